using System.Linq;
using Bribeto.Shared;
using Bribeto.SharedResources;
using Xamarin.Forms;
using Xunit;

namespace Bribeto.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void ResourcesResolveToTheirText()
        {
            Assert.Equal("Sign-In", AppResources.SignIn);
            Assert.Equal("Staff Contacts", AppResources.StaffContacts);
        }

        [Fact]
        public void StartShowsTabsAndRegistersTheDevice()
        {
            var screen = _app.Show();
            Assert.Contains("Tabs: [Home] | Messages | Calendar | Classes | Groups", screen);
            Assert.Contains("Welcome back! Spring concert tickets are on sale.", screen);
            Assert.NotEqual("", Settings.AppUuid);
            Assert.True(AccountManager.Instance.LastRegistered > System.DateTime.MinValue);
        }
    }
}
