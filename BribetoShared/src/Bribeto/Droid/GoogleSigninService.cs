/*
 * Android Google sign-in for IGoogleSigninService. Login stores a callback and launches the Google
 * sign-in screen. OnAuthCompleted turns the returned result into a GoogleLoginResponse that
 * carries either a server auth code or an error message. The constructor publishes itself as the
 * static Instance, replacing any earlier one. Logout signs out in the background and only logs
 * failures.
 */
using System;
using Android.Gms.Auth;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Content;
using System.Threading.Tasks;

using Java.Lang;

using Plugin.CurrentActivity;
using Xamarin.Forms;
using Bribeto.Shared;

[assembly: Dependency(typeof(Bribeto.Droid.GoogleSigninService))]
namespace Bribeto.Droid
{
    public class GoogleSigninService : Java.Lang.Object, IGoogleSigninService
    {
        public static GoogleSigninService Instance { get; private set; }
        /// <summary>
        /// Holds only the most recent Login callback, so a second Login before completion replaces
        /// the first.
        /// </summary>
        private Action<GoogleLoginResponse> _onLoginComplete;

        public GoogleSigninService()
        {
            Instance = this;
        }

        public void Login(Action<GoogleLoginResponse> OnLoginComplete, string loginHint = "")
        {
            // Requests email, profile and a server auth code, so a successful result carries
            // ServerAuthCode.
            var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestEmail()
                .RequestProfile()
                .RequestServerAuthCode("YOUR_GOOGLE_OAUTH_WEB_CLIENT_ID")
                ;
            var domainHint = SocialSigninService.GetDomainHintForProvider("google");
            // A non-empty hint preselects that Google account.
            if (!string.IsNullOrEmpty(loginHint))
            {
                gso.SetAccountName(loginHint);
            }
            var signInIntent = GoogleSignIn.GetClient(CrossCurrentActivity.Current.Activity, gso.Build()).SignInIntent;
            // Request code 1 identifies this sign-in in the activity result. The callback is
            // stored right after launching.
            CrossCurrentActivity.Current.Activity.StartActivityForResult(signInIntent, 1);
            _onLoginComplete = OnLoginComplete;
        }

        public void Logout()
        {
            // Not awaited: errors are caught inside LogoutAsync, and the caller continues at once.
            TaskUtilities.FireAndForgetSafeAsync(LogoutAsync());
        }
        public async Task LogoutAsync()
        {
            System.Console.WriteLine("Google Logout...");
            try
            {
                // Default options are enough to build a client for signing out.
                var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                ;
                await GoogleSignIn.GetClient(CrossCurrentActivity.Current.Activity, gso.Build()).SignOutAsync();
                System.Console.WriteLine("Google Logout OK");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(string.Format("Google Logout {0}", ex.GetBaseException().Message));
            }
        }

        protected string GetSignInResultText(GoogleSignInResult result)
        {
            // Checks in order: a non-empty status message, then timeout, cancel, status code 5,
            // and otherwise a generic text.
            if (!System.String.IsNullOrEmpty(result.Status.StatusMessage))
            {
                return result.Status.StatusMessage;
            }
            if (result.Status.StatusCode == Android.Gms.Common.Apis.Statuses.ResultTimeout.StatusCode)
            {
                return "Timeout";
            }
            if (result.Status.StatusCode == Android.Gms.Common.Apis.Statuses.ResultCanceled.StatusCode)
            {
                return "Canceled";
            }
            // Status code 5 gets advice to add the account in the Android account settings.
            if (result.Status.StatusCode == 5)
            {
                return "You are not signed in with that Google account on this device. Please add it in your Android Settings (Accounts), and try again.\n\n";
            }
            return "An error occurred.";
        }
        /// <summary>
        /// Reports to the callback from the latest Login; if Login was never called, nothing is
        /// invoked.
        /// </summary>
        public void OnAuthCompleted(GoogleSignInResult result)
        {
            if (result.IsSuccess)
            {
                GoogleSignInAccount acct = result.SignInAccount;
                // Success carries the auth code with an empty message, and failure carries an
                // empty code with the message.
                _onLoginComplete?.Invoke(new GoogleLoginResponse
                {
                    AuthCode = acct.ServerAuthCode,
                    Message = string.Empty,
                });
            }
            else
            {
                _onLoginComplete?.Invoke(new GoogleLoginResponse
                {
                    AuthCode = string.Empty,
                    Message = GetSignInResultText(result),
                });
            }
        }
    }
}
