/*
 * Exercises the home screen the fixture returns to before each test: the default facility's links,
 * re-registration on pull-to-refresh, and how CommandListView.PageForUrl maps each kind of URL to
 * a page and a modal flag. For mail, phone and internal links it returns no page, and the mail
 * case is checked through printed output.
 */
using System;
using Bribeto.Shared;
using Xamarin.Forms;
using Xunit;

namespace Bribeto.Tests
{
    [Collection("app")]
    public class HomeTests
    {
        readonly AppFixture _app;

        public HomeTests(AppFixture app)
        {
            _app = app;
            _app.Home();
        }

        [Fact]
        public void HomeShowsTheDefaultFacilitysLinks()
        {
            var screen = _app.Show();
            Assert.Contains("School Website", screen);
            Assert.Contains("Email the Office", screen);
            Assert.Contains("Call the Office", screen);
        }

        [Fact]
        public void PullToRefreshRegistersAgain()
        {
            var before = AccountManager.Instance.LastRegistered;
            var screen = _app.Do("refresh");
            Assert.Contains("TOAST Demo School: Checking for app updates...", screen);
            // A refresh registers the device again, so the timestamp must move past the value
            // captured before the pull.
            Assert.True(AccountManager.Instance.LastRegistered > before);
            Assert.Contains("School Website", _app.Show());

            // A second pull while the first still runs leaves the spinner on.
            var busy = _app.OnMain(() =>
            {
                // The refresh command is taken from the current page's view model and run twice in
                // a row, so the second call starts while the first is still running.
                var refresh = (System.Windows.Input.ICommand)((SubscribedViewModel)Shell.Current.CurrentPage.BindingContext).AppRefreshCommand;
                refresh.Execute(null);
                refresh.Execute(null);
                // Reading IsBusy straight after shows whether the overlapping second call left the
                // spinner on.
                return ((SubscribedViewModel)Shell.Current.CurrentPage.BindingContext).IsBusy;
            });
            Assert.True(busy);
        }

        [Fact]
        public void EachKindOfLinkGoesToItsPage()
        {
            // Runs PageForUrl on the main thread. The flag goes through a local because a lambda
            // cannot capture an out parameter, and it is then copied out.
            Page Open(string url, out bool modal)
            {
                bool m = false;
                var page = _app.OnMain(() => CommandListView.PageForUrl(url, "Title", ref m));
                modal = m;
                return page;
            }

            Assert.IsType<NestingWebViewPage>(Open("https://school.example/news/", out var modal));
            Assert.False(modal);
            Assert.Equal("InfoMenuView", Open("/i/faq", out _).GetType().Name);
            Assert.Equal("AnyBrandStaffListView", Open("menu:_sc_staff_/196423", out _).GetType().Name);
            Assert.IsType<SettingsEditView>(Open("/u/", out modal));
            Assert.True(modal);
            Assert.IsType<WebViewModalPage>(Open("https://school.example/x#apzr=i", out modal));
            Assert.True(modal);
            Assert.Null(Open("mailto:office@school.example", out _));
            // With a subject, the mail link returns no page, and the text Printed returns must
            // hold a line naming the recipient.
            var printed = AppFixture.Printed(() => Assert.Null(Open("mailto:office@school.example?subject=Bus%20times", out _)));
            Assert.Contains("a message to office@school.example" + Environment.NewLine, printed);
            Assert.Null(Open("tel:555 0100", out _));
            Assert.Null(Open("internal:help", out _));

            // Once signed out, a subscriber path yields no page and shows the sign-in prompt
            // instead.
            _app.SignOut();
            Assert.Null(Open("/subscr_1/", out _));
            Assert.Contains("Please Sign In to use this feature.", _app.Show());
        }

        [Fact]
        public void ALinkWithoutAddressSaysSo()
        {
            var screen = _app.Do("tap Lunch Menu");
            Assert.Contains("TOAST Lunch Menu: No links are configured for this item.", screen);
        }
    }
}
