/*
 * xUnit tests that drive the sign-in, sign-up, settings and sign-out screens through the shared
 * AppFixture, sending text commands such as "tap Next" and checking the drawn screen text, then
 * checking AccountManager state or the local database. The constructor signs out first, so each
 * test begins signed out on the Home tab. All tests share one running app, so the tests that
 * change the stored last name or the SMS choice set them back before they end. Which page follows
 * Next depends on the email typed: a password step, Sign-Up, or a social sign-in.
 */
using System;
using Bribeto.Shared;
using Xunit;

namespace Bribeto.Tests
{
    /// <summary>
    /// Every class in the "app" collection shares one AppFixture, and with test parallelization off
    /// for the assembly they run one after another against the same app.
    /// </summary>
    [Collection("app")]
    public class AccountTests
    {
        readonly AppFixture _app;

        public AccountTests(AppFixture app)
        {
            _app = app;
            // SignOut also calls Home, so each test starts with no dialog open and every tab at
            // its first page.
            _app.SignOut();
        }

        /// <summary>
        /// Returns the screen shown after Next: here, the password step for a known email, Sign-Up
        /// for an unknown one, or the outcome of a social sign-in for the student and teacher
        /// addresses.
        /// </summary>
        string ToPasswordStep(string email)
        {
            _app.Do("tap Sign-In");
            _app.Do($"type Email Address = {email}");
            return _app.Do("tap Next");
        }

        [Fact]
        public void SignInWithEmailAndPassword()
        {
            Assert.Contains("[Forgot password?]", ToPasswordStep("parent@home.example"));
            _app.Do("type Password = parent123");
            var screen = _app.Do("tap Sign-In");
            Assert.Contains("[Sam Lee]", screen);
            // The database is read inside OnMain, on the app's main thread; the .Result blocks
            // there until the query finishes.
            var stored = _app.OnMain(() => App.DbConnection.Table<AccountModel>().FirstAsync().Result);
            Assert.Equal(502, stored.Sid);
            Assert.Equal("parent@home.example", stored.Email);
        }

        [Fact]
        public void SignUpWithANewEmail()
        {
            // A fresh GUID keeps the address unused across tests and runs, so Next always leads to
            // Sign-Up rather than the password step.
            var email = $"new{Guid.NewGuid():N}@home.example";
            Assert.Contains("== Sign-Up ==", ToPasswordStep(email));
            _app.Do("type First Name = Robin");
            _app.Do("type Last Name = Hart");
            _app.Do("pick I am a ... = Parent");
            _app.Do("type Password = secret12");
            _app.Do("type Password (again) = secret12");
            var screen = _app.Do("tap Sign-Up");
            Assert.Contains("[Robin Hart]", screen);
            Assert.Equal(email, AccountManager.Instance.Account.Email);
        }

        [Fact]
        public void SignInWithGoogle()
        {
            var screen = ToPasswordStep("student@students.example");
            Assert.Contains("[Alex Kim]", screen);
            // No password is typed: the student address finishes signing in at Next, and the
            // session records google as its issuer.
            Assert.Equal("google", new SocialSigninService().GetSessionSocialIssuer());
        }

        [Fact]
        public void MicrosoftSignInThatCannotReachItsServiceGivesTheError()
        {
            var screen = ToPasswordStep("teacher@staff.example");
            Assert.Contains("ALERT Sign-In:", screen);
            Assert.Contains("Do you want to sign in a different way?", screen);
            Assert.False(AccountManager.Instance.Account.IsSignedIn);
        }

        [Fact]
        public void SaveSettingsKeepsTheChange()
        {
            _app.SignIn("parent@home.example", "parent123");
            _app.Do("tap Sam Lee");
            _app.Do("tap View / Change Settings");
            _app.Do("type Last Name = Leeds");
            Assert.Contains("TOAST Settings: Saved", _app.Do("tap Save Changes"));
            // The last name is checked after AppRegisterOrLogin runs again, not read straight from
            // the settings page.
            _app.OnMain(() => AccountManager.Instance.AppRegisterOrLogin()).Wait();
            Assert.Equal("Leeds", AccountManager.Instance.Account.LastName);

            // Puts the name back, so later tests that look for "Sam Lee" still find it.
            _app.Do("type Last Name = Lee");
            _app.Do("tap Save Changes");
        }

        [Fact]
        public void SettingsShowTheSmsChoiceTheAccountHas()
        {
            _app.SignIn("parent@home.example", "parent123");
            // The choice is set on the account object directly, not through the page; the finally
            // block restores NO even if an assertion fails.
            _app.OnMain(() => AccountManager.Instance.Account.NotifyPhone = NotifyPhoneObj.YES);
            try
            {
                _app.Do("tap Sam Lee");
                var screen = _app.Do("tap View / Change Settings");
                Assert.DoesNotContain("ALERT SMS Text Notifications", screen);
                Assert.Contains("SMS Text Options: SMS: Yes", screen);
            }
            finally
            {
                _app.OnMain(() => AccountManager.Instance.Account.NotifyPhone = NotifyPhoneObj.NO);
            }
        }

        [Fact]
        public void SignOutResetsTheAccount()
        {
            _app.SignIn("parent@home.example", "parent123");
            _app.Do("tap Sam Lee");
            Assert.Contains("ALERT Are you sure?", _app.Do("tap Sign Out"));
            var screen = _app.Do("answer OK");
            Assert.Contains("TOAST Sign Out: You have signed out.", screen);
            Assert.Contains("[Sign-In]", screen);
            Assert.False(AccountManager.Instance.Account.IsSignedIn);
        }

        [Fact]
        public void SignInErrors()
        {
            ToPasswordStep("parent@home.example");
            _app.Do("type Password = abc");
            // A three-letter password is marked on the field itself rather than sent on.
            Assert.Contains("<Password: ***> (highlighted)", _app.Do("tap Sign-In"));

            _app.Do("type Password = wrong-password");
            Assert.Contains("TOAST Campus App: Sign In was not successful. Please check your email and password.", _app.Do("tap Sign-In"));
            Assert.False(AccountManager.Instance.Account.IsSignedIn);

            _app.Home();
            // An unused email reaches Sign-Up; the known email is then typed on that page, so once
            // the passwords match the server reports the existing account. The mismatch alert
            // comes first and must be answered.
            ToPasswordStep($"other{Guid.NewGuid():N}@home.example");
            _app.Do("type Email Address = parent@home.example");
            _app.Do("type First Name = Sam");
            _app.Do("type Last Name = Lee");
            _app.Do("pick I am a ... = Parent");
            _app.Do("type Password = secret12");
            _app.Do("type Password (again) = secret13");
            Assert.Contains("ALERT Sign-Up: The passwords do not match.", _app.Do("tap Sign-Up"));
            _app.Do("answer OK");
            _app.Do("type Password (again) = secret12");
            Assert.Contains("An account with this email already exists.", _app.Do("tap Sign-Up"));
        }
    }
}
