/*
 * Presents the password step of sign-in, reusing the first step's email layout and signing in
 * through the account manager. The base constructor calls the overridden AddFields and AddButtons
 * before this constructor's body runs, so every entry and button exists before the email and
 * detail text are filled in. Submit validates both fields, awaits the login, returns to the shell
 * root once the account is signed in, and publishes failures as an alert on the message bus.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using Bribeto.Shared.Events;
using Bribeto.SharedResources;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class SignInViewStep2 : SignInView
    {

        protected Entry _passwordEntry;
        protected Entry _passwordEntry2;

        protected override string GetTitle()
        {
            return Config.SIGNIN_LBL;
        }

        /// <summary>
        /// Runs after the base constructor has built the layout, so _emailEntry and _lblDetail
        /// already exist to take the values passed from the first step.
        /// </summary>
        public SignInViewStep2(string email = "", string detail = "") : base()
        {
            _emailEntry.Text = email;
            _lblDetail.Text = detail;
        }

        protected override async Task Submit()
        {
            if (Validate())
            {
                _btnSubmit.IsEnabled = false;
                SignInViewModel.SignInParams p = new SignInViewModel.SignInParams {
                    username = _emailEntry.Text,
                    password = _passwordEntry.Text
                };
                ViewModel.IsBusy = true;
                try {
                    await AccountManager.Instance.AppRegisterOrLogin(p.username, p.password);
                    _passwordEntry.Text = "";
                    // If the login returns without a signed-in account, the page stays open with
                    // the password already cleared.
                    if (AccountManager.Instance.Account.IsSignedIn)
                    {
                        await Shell.Current.Navigation.PopToRootAsync();
                    }
                } catch (Exception ex) {
                    // Errors go out as an AlertEvent on MessageBus rather than into _lblError as
                    // in the first step.
                    string detail = App.TranslateException(ex.GetBaseException().Message);
                    AlertEvent a = new AlertEvent
                    {
                        Title = Config.SIGNIN_LBL,
                        Alert = "An error occurred. Please try again later. (" + detail + ")"
                    };
                    MessageBus.Current.SendMessage(a);
                }
                // The catch takes every Exception, so the busy flag and button are reset on both
                // paths.
                ViewModel.IsBusy = false;
                _btnSubmit.IsEnabled = true;
            }
        }

        protected override void AddFields(StackLayout layout)
        {
            base.AddFields(layout);
            _passwordEntry = new PasswordEntry
            {
                Placeholder = AppResources.Password
            };
            AutomationProperties.SetIsInAccessibleTree(_passwordEntry, true);
            AutomationProperties.SetName(_passwordEntry, "Password");
            // When a second password entry exists, Return moves focus to it; otherwise it submits.
            _passwordEntry.Completed += async (s, e) =>
            {
                if(_passwordEntry2 != null)
                    _passwordEntry2.Focus();
                else
                    await Submit();
            };
            // Virtual hook so a subclass can place more fields, such as a second password entry;
            // it runs after the base fields, so the password sits below the email, hint and error
            // label.
            AddPasswordField(layout);
            layout.Children.Add(_lblDetail);
        }

        protected virtual void AddPasswordField(StackLayout layout)
        {
            layout.Children.Add(_passwordEntry);
        }

        /// <summary>
        /// Replaces the base buttons entirely, so the Next button, the email entry's Completed
        /// handler and the focus on the email entry are not added.
        /// </summary>
        protected override void AddButtons(StackLayout layout)
        {
            _btnSubmit = new Button
            {
                Text = AppResources.SignIn,
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(_btnSubmit, true);
            AutomationProperties.SetName(_btnSubmit, "Sign In Button");
            AutomationProperties.SetHelpText(_btnSubmit, "Tap to sign in.");
            _btnSubmit.Clicked += async (object sender, EventArgs args) =>
            {
                await Submit();
            };
            layout.Children.Add(_btnSubmit);

            var button = new Button
            {
                Text = "Forgot password?",
                HorizontalOptions = LayoutOptions.Center,
                Padding = 4
            };

            button.Clicked += (object sender, EventArgs e) =>
            {
                Navigation.PushAsync(new WebViewPage("https://portal.example/reg/resetpwd?" + _emailEntry.Text, "Set New Password"), App.UseAnimation());
            };
            layout.Children.Add(button);
            
            Appearing += (sender, e) =>
            {
                _passwordEntry.Focus();
            };
        }

        /// <summary>
        /// The base check runs first and trims the email; each field is highlighted on its own, so
        /// email "ab" with password "12345" marks both yellow.
        /// </summary>
        protected override bool Validate()
        {
            var isValid = base.Validate();
            _passwordEntry.BackgroundColor = Color.Default;
            if (_passwordEntry.Text == null || _passwordEntry.Text.Length < 6)
            {
                _passwordEntry.BackgroundColor = Color.Yellow;
                isValid = false;
            }
            return isValid;
        }


    }


}
