/*
 * Drives the hall-pass flow through the shared app fixture, with a parent signed in by the
 * constructor before each test. A submitted pass is kept as an expiry time in
 * Settings.HallPassExpires and a query string in preferences. CheckIfUnexpired reads both to
 * decide whether to reopen the status page or leave the current screen alone.
 */
using System;
using Bribeto.Shared;
using Xunit;

namespace Bribeto.Tests
{
    [Collection("app")]
    public class HallPassTests
    {
        readonly AppFixture _app;

        public HallPassTests(AppFixture app)
        {
            _app = app;
            _app.SignIn("parent@home.example", "parent123");
        }

        [Fact]
        public void SubmitOpensTheStatusPageAndRemembersTheExpiry()
        {
            Assert.Contains("Choose Destination", _app.Do("tap hallpass.png"));
            _app.Do("pick Choose Destination = Library");
            var screen = _app.Do("tap Submit");
            Assert.Contains("web page https://app.example/user/hallpass/?id=", screen);
            Assert.Contains("dest=Library", screen);
            Assert.True(Settings.HallPassExpires > DateTime.UtcNow);
        }

        [Fact]
        public void AnUnexpiredPassComesBack()
        {
            // An expiry five minutes ahead makes the stored pass live, so the check must reopen
            // the status page with exactly the saved query string.
            Settings.HallPassExpires = DateTime.UtcNow.AddMinutes(5);
            Xamarin.Essentials.Preferences.Set(HallPassViewModel.PREFS_HALLPASS_PARAMS, "id=1&dest=Office");
            _app.OnMain(() => HallPassViewModel.CheckIfUnexpired(null));
            Assert.Contains("web page https://app.example/user/hallpass/?id=1&dest=Office", _app.Show());

            _app.Home();
            // The same stored pass, now expired a minute ago, must leave the home screen in place.
            Settings.HallPassExpires = DateTime.UtcNow.AddMinutes(-1);
            _app.OnMain(() => HallPassViewModel.CheckIfUnexpired(null));
            Assert.Contains("Welcome back!", _app.Show());
        }

        [Fact]
        public void EndAsksThenEndsThePass()
        {
            _app.Do("tap hallpass.png");
            _app.Do("pick Choose Destination = Nurse");
            _app.Do("tap Submit");
            Assert.Contains("ALERT Hall Pass: End this Hall Pass?", _app.Do("tap End"));
            var screen = _app.Do("answer Yes");
            Assert.Contains("Choose Destination", screen);
            Assert.DoesNotContain("TOAST", screen);

            // Running the check after the pass ended must not bring it back, which the missing
            // confirmation on a second End shows.
            _app.OnMain(() => HallPassViewModel.CheckIfUnexpired(null));
            Assert.DoesNotContain("ALERT", _app.Do("tap End"));
        }
    }
}
