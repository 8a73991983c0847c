using System;
using System.Threading.Tasks;

namespace Bribeto.Shared
{
    public interface ISocialSigninService
    {
        bool SignOut();
    }

    public partial class SocialSigninService : ISocialSigninService
    {
        /// <summary>
        /// Signs in with the provider ("google" or "azuread"), then registers with the server using
        /// its token. Returns "" on success, else the error text.
        /// </summary>
        public async Task<string> SignIn(string provider, string loginHint = "")
        {
            try
            {
                string token = provider == "google" ? await GoogleSignIn(loginHint) : await AzureAdSignIn(loginHint);
                await AccountManager.Instance.AppRegisterOrLogin(wantExceptions: true, oauth2_iss: provider, oauth2_token: token);
                return AccountManager.Instance.Account.Sid != null ? "" : $"Sign In was not successful ({provider}).";
            }
            catch (Exception ex)
            {
                Console.WriteLine("SignIn {0}: {1}", provider, ex.GetBaseException().Message);
                return ex.GetBaseException().Message;
            }
        }
    }
}
