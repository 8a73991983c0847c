/*
 * Sign-up form that extends the sign-in step page with name, category, locale and confirm-password
 * fields. AddFields builds the controls and chains keyboard "Completed" focus from one field to
 * the next. Submit runs Validate, which marks bad fields yellow, then SaveToServer posts the
 * registration. When the server returns a session id, the same email and password are used to log
 * in and the view pops to root. Any other server message or exception text is broadcast as an
 * AlertEvent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Forms;
using Bribeto.Shared.Events;
using Bribeto.SharedResources;

namespace Bribeto.Shared
{
    public class SignUpView : SignInViewStep2
    {

        protected Entry _signupCodeEntry;

        protected Entry _firstNameEntry;

        protected Entry _lastNameEntry;

        protected Picker _categoryPicker;

        protected Picker _localePicker;

        /// <summary>
        /// The base receives empty strings, and the optional email prefills the email entry that
        /// the base creates.
        /// </summary>
        public SignUpView(string email = "") : base("", "") {
            IconImageSource = "signup.png";
            _emailEntry.Text = email;
        }

        protected override string GetTitle() {
            return Config.SIGNUP_LBL;
        }

        override protected void AddButtons(StackLayout layout) {
            _btnSubmit = new Button {
                Text = Config.SIGNUP_LBL,
                HorizontalOptions = LayoutOptions.Center,
            };
            AutomationProperties.SetIsInAccessibleTree(_btnSubmit, true);
            AutomationProperties.SetName(_btnSubmit, "Sign Up");
            AutomationProperties.SetHelpText(_btnSubmit, "Tap to sign up.");
            // Both this button and the confirm-password Completed handler call Submit, so Submit
            // guards against an already signed-in account.
            _btnSubmit.Clicked += async (object sender, EventArgs args) => await Submit();
            layout.Children.Add(_btnSubmit);
        }
        
        override protected void AddFields(StackLayout layout) {
            // The base fields, including _emailEntry and _passwordEntry, must exist before the
            // handlers below are attached to them.
            base.AddFields(layout);

            // This handler captures _firstNameEntry by field and reads it only when fired, so it
            // can be attached before the entry is created a few lines below.
            _emailEntry.Completed += (s, e) => {
                _firstNameEntry.Focus();
            };
            _firstNameEntry = new Entry {
                Placeholder = "First Name",
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
            };
            layout.Children.Add(_firstNameEntry);
            _firstNameEntry.Completed += (s, e) => {
                _lastNameEntry.Focus();
            };
            _lastNameEntry = new Entry {
                Placeholder = "Last Name",
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
            };
            layout.Children.Add(_lastNameEntry);
            _lastNameEntry.Completed += (s, e) => {
                _passwordEntry.Focus();
            };

            // Each option is a Tuple: Item2 is the displayed text and Item1 is the value sent as
            // custom1.
            _categoryPicker = new Picker {
                Title = "I am a ...",
                ItemsSource = Config.CUSTOM1_OPTS,
                ItemDisplayBinding = new Binding("Item2"),
            };
            layout.Children.Add(_categoryPicker);

            _localePicker = new Picker {
                Title = "Translation Preference (optional)",
                ItemsSource = LocaleObj.All,
                ItemDisplayBinding = new Binding("Label"),
            };

            _passwordEntry2 = new PasswordEntry {
                Placeholder = $"{AppResources.Password} (again)",
            };
            // Pressing return on the last password field submits the form directly.
            _passwordEntry2.Completed += async (s, e) => {
                await Submit();
            };

            layout.Children.Add(new Label {
                Text = "Choose a password:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Config.COLOR_SUBTITLE
            });
            layout.Children.Add(_passwordEntry);
            layout.Children.Add(_passwordEntry2);
        }

        /// <summary>
        /// Left empty because AddFields places _passwordEntry itself, below the "Choose a
        /// password:" label.
        /// </summary>
        override protected void AddPasswordField(StackLayout layout) {
        }

        override protected bool Validate() {
            // The base checks run first and their result is kept; the checks below can only turn
            // it false.
            bool isValid = base.Validate();

            // Colours are reset before every check, so a field that was fixed since the last
            // attempt loses its yellow highlight.
            _firstNameEntry.BackgroundColor = Color.Default;
            _lastNameEntry.BackgroundColor = Color.Default;
            _categoryPicker.BackgroundColor = Color.Default;
            _passwordEntry2.BackgroundColor = Color.Default;
            if (_signupCodeEntry != null) {
                _signupCodeEntry.BackgroundColor = Color.Default;
                // Only checked when a signup code field exists; the code must be 1 to 12
                // characters.
                if (_signupCodeEntry.Text == null || _signupCodeEntry.Text.Length < 1 || _signupCodeEntry.Text.Length > 12) {
                    _signupCodeEntry.BackgroundColor = Color.Yellow;
                    isValid = false;
                }
            }

            if (_firstNameEntry.Text == null || _firstNameEntry.Text.Length < 1 || _firstNameEntry.Text.Length > Config.USER_FIRSTNAME_MAX_LENGTH) {
                _firstNameEntry.BackgroundColor = Color.Yellow;
                isValid = false;
            }
            // Both no selection (-1) and the first option (0) count as invalid, so index 0 is
            // never accepted as a category.
            if (_categoryPicker.SelectedIndex <= 0)
            
            {
                _categoryPicker.BackgroundColor = Color.Yellow;
                isValid = false;
            }
            if (_lastNameEntry.Text == null || _lastNameEntry.Text.Length < 1 || _lastNameEntry.Text.Length > Config.USER_LASTNAME_MAX_LENGTH) {
                _lastNameEntry.BackgroundColor = Color.Yellow;
                isValid = false;
            }
            // The confirm field is only checked for null here; whether it matches is checked at
            // the end.
            if (_passwordEntry2.Text == null) {
                _passwordEntry2.BackgroundColor = Color.Yellow;
                isValid = false;
            }
            if (_passwordEntry.Text == null || _passwordEntry.Text.Length > Config.USER_PASSWORD_MAX_LENGTH) {
                _passwordEntry.BackgroundColor = Color.Yellow;
                isValid = false;
            }

            // The mismatch alert appears only when every other check passed, so the user first
            // sees the field highlights.
            if (isValid && _passwordEntry.Text != _passwordEntry2.Text) {
                isValid = false;
                DisplayAlert(GetTitle(), "The passwords do not match.", AppResources.OK);
            }

            return isValid;
        }

        override protected async Task Submit() {
            // Sign-up is skipped when an account is already signed in.
            if (AccountManager.Instance.Account.IsSignedIn) {
                // just in case
                return;
            }

            if (Validate()) {
                // The button is disabled and IsBusy is set until SaveToServer returns, which
                // blocks repeat taps during the request.
                _btnSubmit.IsEnabled = false;
                ViewModel.IsBusy = true;

                await SaveToServer();

                _btnSubmit.IsEnabled = true;
                ViewModel.IsBusy = false;
            }
        }

        public async Task SaveToServer() {
            string alert = null;
            try {
                string uri = Config.REGISTER_URL;
                var post_params = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("register", "1"),
                    new KeyValuePair<string, string>("first_name", _firstNameEntry.Text),
                    new KeyValuePair<string, string>("last_name", _lastNameEntry.Text),
                    new KeyValuePair<string, string>("password", _passwordEntry.Text),
                    new KeyValuePair<string, string>("username", _emailEntry.Text),
                    new KeyValuePair<string, string>("custom1", ((Tuple<string, string>)_categoryPicker.SelectedItem).Item1),
                    new KeyValuePair<string, string>("notify_push", "1"),
                    new KeyValuePair<string, string>("hw_sound", "1"),
                };
                if (_signupCodeEntry != null) {
                    post_params.Add(new KeyValuePair<string, string>("signup_code", _signupCodeEntry.Text));
                }
                // Locale is optional; the parameter is added only when a locale was chosen.
                if (_localePicker.SelectedItem != null)
                {
                    LocaleObj locale = _localePicker.SelectedItem as LocaleObj;
                    post_params.Add(new KeyValuePair<string, string>("locale", locale.Code));
                }
                // The reply is read as SignUpResponse whether or not the HTTP status signals
                // success; null JSON values are ignored.
                SignUpResponse response = JsonConvert.DeserializeObject<SignUpResponse>(await (await App.restClient.PostAsync(uri, new FormUrlEncodedContent(post_params))).Content.ReadAsStringAsync(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                alert = response.Alert;
                // A non-null Sid means the account was created, so the app logs in with the
                // entered credentials and then returns to the root page.
                if (response.Sid != null) {
                    await AccountManager.Instance.AppRegisterOrLogin(_emailEntry.Text, _passwordEntry.Text);
                    await Navigation.PopToRootAsync();
                }
            } catch (Exception e) {
                alert = e.Message;
            }

            // "Saved" is not shown as an alert; any other non-empty text, including an exception
            // message, is broadcast.
            if (!String.IsNullOrEmpty(alert) && alert != "Saved") {
                var alertEvent = new AlertEvent {
                    Title = GetTitle(),
                    Alert = alert
                };
                MessageBus.Current.SendMessage(alertEvent);
            }
        }
        private void emailEntry_Completed(object s, EventArgs e)
        {
            _firstNameEntry.Focus();
        }
        private void codeEntry_Completed(object s, EventArgs e)
        {
            _signupCodeEntry.Focus();

        }
        private void firstNameEntry_Completed(object s, EventArgs e)
        {
            _firstNameEntry.Focus();

        }
        private void lastNameEntry_Completed(object s, EventArgs e)
        {
            _lastNameEntry.Focus();
        }
        private void passwordEntry_Completed(object s, EventArgs e)
        {
            _passwordEntry.Focus();
        }
        private async void btnSubmit_Clicked(object s, EventArgs e)
        {
            await Submit();
        }
    }
}
