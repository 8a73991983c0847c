/*
 * View model for the sign-in page. It sets the page title and icon. SignInParams groups a username
 * and a password as public fields.
 */
using ReactiveUI;
using Newtonsoft.Json;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class SignInViewModel : BaseViewModel
    {
        public struct SignInParams
        {
            public string username;
            public string password;
        }
        public SignInViewModel()
        {
            Title = App.MakeTitle(Config.SIGNIN_LBL);
            Icon = "signin.png";
        }
    }
}
