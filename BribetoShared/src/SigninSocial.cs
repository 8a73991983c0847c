/*
 * Signs the user in and out through Google or Azure AD, and works out from the session's logout
 * URL which of the two was used. Google sign-in is callback based: the platform service is
 * started, and a semaphore waits until OnLoginComplete stores the response and releases it. Azure
 * AD uses a static MSAL public client, built on first use, with a forced interactive login. After
 * either sign-in succeeds, navigation pops back to the root without being awaited.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Microsoft.Identity.Client;
using System.Linq;
using Plugin.CurrentActivity;

#pragma warning disable IDE1006

namespace Bribeto.Shared
{
    /// <summary>
    /// Result of a platform Google login. An empty AuthCode marks a failed or cancelled sign-in,
    /// and Message gives the reason.
    /// </summary>
    public class GoogleLoginResponse
	{
		public string AuthCode { get; set; }
		public string Message { get; set; }
	}

    internal class SignInException : Exception
    {
        public SignInException(string msg) : base(msg) { }
    }

	public partial class SocialSigninService
	{
	    protected GoogleLoginResponse _googleLoginResponse;

		protected static int CompileTimeConfigCheck_SOCIAL()
		{
			return 0;
		}

		protected static int CompileTimeConfigCheck_AZUREAD_only()
		{
			return 0;
		}

		protected static int CompileTimeConfigCheck_GOOGLE_only()
		{
			return 0;
		}

		/// <summary>
		/// Pairs the providers in Config.SOCIAL_OPTIONS with the domains by position. An unknown
		/// provider gives index -1, the array access throws, and the catch turns that into an empty
		/// string. A count mismatch also gives an empty string.
		/// </summary>
		public static string GetDomainHintForProvider(string authprovider)
		{
			try
			{
				string[] providers = Config.SOCIAL_OPTIONS.Split(",");
				string[] domains = "students.example,staff.example".Split(",");
				if (providers.Length == domains.Length) {
					var providerIndex = Array.IndexOf(providers, authprovider);
					return domains[providerIndex];
				}
			}
			catch(IndexOutOfRangeException)
			{ }
			return String.Empty;
		}

	    /// <summary>
	    /// Starts at 0 with a maximum of 1, so GoogleSignIn waits until the login callback releases
	    /// it once.
	    /// </summary>
	    protected SemaphoreSlim _syncLoginCallback = new SemaphoreSlim(0, 1);
	    private void OnLoginComplete(GoogleLoginResponse response)
	    {
	        Console.WriteLine("OnLoginComplete: " + response.AuthCode + " " + response.Message);
	        _googleLoginResponse = response;
	        _syncLoginCallback.Release();
	    }
		protected async Task<string> GoogleSignIn(string loginHint = "")
		{
			var googleService = DependencyService.Get<IGoogleSigninService>();
			if (googleService == null)
				throw new SignInException("Google Sign In is not available in this app version.");
			googleService.Login(OnLoginComplete, loginHint);

			// No answer within 5 minutes fails the sign-in.
			if (!await _syncLoginCallback.WaitAsync(300000)) // 5 min
				throw new SignInException("Sign In timed out.");

		    // When there is no message, a generic cancellation text is used.
		    if (_googleLoginResponse?.AuthCode == string.Empty)
		    {
		        throw new SignInException(_googleLoginResponse?.Message ?? "Sign In was cancelled.");
		    }

		    Shell.Current.Navigation.PopToRootAsync().FireAndForgetSafeAsync();
		    return _googleLoginResponse?.AuthCode;
		}

		public static void GoogleSignOut()
		{
			var googleService = DependencyService.Get<IGoogleSigninService>();
			googleService.Logout();
		}


		public static IPublicClientApplication PCA = null;
		public static string[] AzureAdScopes = { "openid", "email", "profile" };

		protected static void AzureAdInit()
		{
			// Built once, then shared by every sign-in and sign-out call.
			if (PCA == null) {
				var bld = PublicClientApplicationBuilder.Create("YOUR_AZURE_AD_CLIENT_ID")
								.WithRedirectUri("msauth.com.bribeto.zalvetix://auth");
				string hint = GetDomainHintForProvider("azuread");
				PCA = bld.Build();
			}
		}

		public static async Task<string> AzureAdSignIn(string loginHint = "")
		{
			AzureAdInit();

			AuthenticationResult authResult = null;

			var accounts = await PCA.GetAccountsAsync();
			authResult = await PCA.AcquireTokenInteractive(AzureAdScopes)
							.WithLoginHint(loginHint)
							.WithPrompt(Prompt.ForceLogin)
							.WithParentActivityOrWindow(CrossCurrentActivity.Current.Activity)
							.ExecuteAsync();

			if (authResult != null) {
				Shell.Current.Navigation.PopToRootAsync().FireAndForgetSafeAsync();
				return authResult.AccessToken;
			}
			throw new Exception("You could not be authenticated.");
		}

		public static async Task AzureAdSignOut()
		{
			AzureAdInit();
			var accounts = await PCA.GetAccountsAsync();
			// Reads the account list again after each removal and stops only when no accounts
			// remain.
			while(accounts.Any())
			{
				await PCA.RemoveAsync(accounts.FirstOrDefault());
				accounts = await PCA.GetAccountsAsync();
			}
		}

		/// <summary>
		/// Returns true when the issuer is known. The Azure AD account removal is started but not
		/// awaited.
		/// </summary>
		public bool SignOut()
		{
			var issuer = GetSessionSocialIssuer();
			if (issuer == "azuread") {
				AzureAdSignOut().FireAndForgetSafeAsync();
				return true;
			}
			if (issuer == "google") {
				GoogleSignOut();
				return true;
			}
			return false;
		}

		public string GetSessionSocialIssuer()
		{
			// Only the exact Google logout URL maps to "google". Any other URL containing
			// "windows" maps to "azuread". Everything else gives an empty string.
			var url = AccountManager.Instance.LogoutUrl;
			if (!string.IsNullOrEmpty(url))
			{
				if (url == "https://accounts.google.com/logout")
					return "google";
				if (url.Contains("windows"))
					return "azuread";
			}
			return string.Empty;
		}

		/// <summary>
		/// Does nothing when no issuer is found.
		/// </summary>
		public async Task SignInAgain()
		{
			string social = GetSessionSocialIssuer();
			if (social != string.Empty)
			{
				await SignIn(social, "");
			}
		}

	}
}
