using System;
using System.Threading.Tasks;
using Bribeto.SharedResources;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class SignInView : BaseView
    {
        /// <summary>
        /// Gets the view model for this view.
        /// </summary>
        public SignInViewModel ViewModel => BindingContext as SignInViewModel;

        protected Label _lblDetail = new()
        {
            TextColor = Color.DarkGray,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
        };
        protected Label _lblError = new()
        {
            TextColor = Color.Red,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
        };
        protected Entry _emailEntry;
        protected Button _btnSubmit;
        protected string domain_hint = "";

        public SignInView()
        {
            Title = GetTitle();
            BindingContext = new SignInViewModel();
            domain_hint = "district.example,schools.example".Split(",")[0];

            StackLayout layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 10, 10, 10),
                Orientation = StackOrientation.Vertical,
            };

            AddFields(layout);

            AddButtons(layout);

            ActivityIndicator busyIndicator = new ActivityIndicator
            {
                Color = Config.COLOR_THEME,
                IsEnabled = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            busyIndicator.BindingContext = BindingContext;
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            layout.Children.Add(busyIndicator);

            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += (s, e) =>
            {
                Navigation.PushAsync(new WebViewPage("https://portal.example/help/terms?ref=appsignin", AppResources.AppTerms), App.UseAnimation());
            };

            var _lblTerms = new Label
            {
                Text = AppResources.AppTerms,
                TextDecorations = TextDecorations.Underline,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            _lblTerms.GestureRecognizers.Add(gestureRecognizer);

            layout.Children.Add(_lblTerms);

            Content = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = layout
            };

            App.ShowedSigninTip = true;
        }

        protected virtual string GetTitle()
        {
            return Config.SIGNIN_LBL + " / " + Config.SIGNUP_LBL;
        }

        protected virtual void AddFields(StackLayout layout)
        {
            _emailEntry = new ClearableEntry
            {
                Keyboard = Keyboard.Email,
                Placeholder = "Email Address"
            };
            AutomationProperties.SetIsInAccessibleTree(_emailEntry, true);
            AutomationProperties.SetName(_emailEntry, "Email address");
            layout.Children.Add(_emailEntry);
            if (domain_hint != "") {
                layout.Children.Add(new Label
                {
                    TextColor = Color.DarkGray,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Text = "If you have an @" + domain_hint + " email address, you can just enter the part before the \"@\"."
                });
            }

            layout.Children.Add(_lblError);
        }

        protected virtual void AddButtons(StackLayout layout)
        {
            _btnSubmit = new Button
            {
                Text = "Next",
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(_btnSubmit, true);
            AutomationProperties.SetName(_btnSubmit, "Next Button");
            AutomationProperties.SetHelpText(_btnSubmit, "Tap to continue.");
            _btnSubmit.Clicked += async (object sender, EventArgs args) =>
            {
                await Submit();
            };
            layout.Children.Add(_btnSubmit);

            _emailEntry.Completed += async (s, e) =>
            {
                await Submit();
            };

            Appearing += (sender, e) =>
            {
                _emailEntry.Focus();
            };
        }

        protected virtual async Task Submit()
        {
            _lblError.Text = "";
            if (Validate())
            {
                if (!_emailEntry.Text.Contains("@") && domain_hint != "") {
                    _emailEntry.Text = _emailEntry.Text + "@" + domain_hint;
                }
                try
                {
                    _btnSubmit.IsEnabled = false;
                    await GoToNextStep();
                } catch (Exception ex) {
                    string s = ex.GetBaseException().Message;
                    Console.WriteLine(s);
                    _lblError.Text = App.TranslateException(s);
                } finally {
                    _btnSubmit.IsEnabled = true;
                    ViewModel.IsBusy = false;
                }
            }
        }
        protected async Task GoToNextStep(bool skip_sso = false) {
            string email = _emailEntry.Text;
#if ANDROID
            if (string.IsNullOrEmpty(AllaNor.Droid.Config.GoogleClientID) && string.IsNullOrEmpty(AllaNor.Droid.Config.AzureClientId))
            {
                skip_sso = true; //no point checking for email action
            }
#endif
            ViewModel.IsBusy = true;
            string extra_parameter = skip_sso ? "&xsso=1" : "";
            string result = await App.restClient.GetStringAsync("https://portal.example/api/u/login?email=" + System.Web.HttpUtility.UrlEncode(email) + extra_parameter);
            ViewModel.IsBusy = false;
            GetLoginResponseModel  r = Newtonsoft.Json.JsonConvert.DeserializeObject<GetLoginResponseModel>(result, new Newtonsoft.Json.JsonSerializerSettings {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            });
            switch (r.Action)
            {
                case "signup":
                    await Navigation.PushAsync(new SignUpView(email));
                    break;
                case "azuread":
                case "google":
                    string error = await new SocialSigninService().SignIn(r.Action, email);
                    if(error != ""){
                        if (await DisplayAlert(AppResources.SignIn, error + " Do you want to sign in a different way?", "Yes", "No"))
                            await GoToNextStep(true);
                    }
                    break;
                case "pwd":
                case "classlink":
                    await Navigation.PushAsync(new SignInViewStep2(email, r.Detail));
                    break;
                default:
                    await DisplayAlert(AppResources.SignIn, r.Detail + "\n\nPlease contact support (" + r.Action + ").", "OK");
                    break;
            }
        }

        protected virtual bool Validate()
        {
            var isValid = true;
            _emailEntry.BackgroundColor = Color.Default;

            _emailEntry.Text = _emailEntry.Text?.Trim();
            if (_emailEntry.Text == null || _emailEntry.Text.Length < 3 || (!_emailEntry.Text.Contains("@") && domain_hint == ""))
            {
                _emailEntry.BackgroundColor = Color.Yellow;
                isValid = false;
            }
            return isValid;
        }
    }
}
