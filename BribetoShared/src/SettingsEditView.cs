/*
 * A settings page that edits a working copy of the shared account from AccountManager. Edits reach
 * the shared account only when Save is pressed. BuildUI builds every table section once, from the
 * constructor. ShowUI then empties tableRoot and refills it from those same section objects, in
 * either a collapsed or an expanded layout. OnAppearing always falls back to the collapsed layout
 * and reloads the working copy from the shared account. Cells bind two-way to the working copy's
 * properties, and most cells get their enabled state from the copy's sign-in flags.
 */
using System;
using Bribeto.SharedResources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bribeto.Shared
{   
    /// <summary>
    /// Holds the working account copy, the cells and the reusable table sections that ShowUI
    /// arranges.
    /// </summary>
    public class SettingsEditView : BaseView
    {
        /// <summary>
        /// The "Delete Account" action opens this address in a WebViewModalPage. The field is
        /// static and not readonly, so assigning it changes it for every instance.
        /// </summary>
        public static string URL_DELETE_USER = "https://service.example/api/u/delete";

        /// <summary>
        /// The working copy is the page's binding context. Edits stay here until Save copies them
        /// into AccountManager.Instance.Account with CopyAll.
        /// </summary>
        protected AccountModel Account = new AccountModel();

        protected EntryCell _firstNameEntry;
        protected EntryCell _lastNameEntry;

        protected PickerCell _localePickerCell;
        protected PickerCell _categoryPickerCell;
        protected PickerCell _emailPickerCell;
        protected PickerCell _phonePickerCell;
        /// <summary>
        /// Baseline for the SMS handler in BuildUI; a phone choice that differs from it can be
        /// reverted to it.
        /// </summary>
        protected string _notifyPhoneInitialValue;

        /// <summary>
        /// Only BuildUI reads this, from the constructor. When true, the email and name cells also
        /// get IsEnabled bindings, which replace their fixed enabled value.
        /// </summary>
        protected bool editable = true;

        /// <summary>
        /// ShowUI clears and refills this on every call; the sections inside it are reused, not
        /// rebuilt.
        /// </summary>
        protected TableRoot tableRoot;

        /// <summary>
        /// Collapsed layout: a single button section that switches to the expanded layout.
        /// </summary>
        protected TableSection secExpand;

        /// <summary>
        /// Header section for the expanded layout, holding the hint about saving.
        /// </summary>
        protected TableSection secExpanded;

        protected TableSection secNotifSettings;

        protected TableSection secUserSettings;

        protected TableSection secUserActions;

        protected TableSection secDeviceSettings;

        /// <summary>
        /// Builds all sections once; later ShowUI calls only rearrange them. The table stays empty
        /// until OnAppearing first calls ShowUI.
        /// </summary>
        public SettingsEditView() : base()
        {
            Title = Config.SETTINGS_LBL;

			// Binding context will stretch to all children
            this.BindingContext = Account;

            BuildUI();
        }

        /// <summary>
        /// Runs on every appearance, so the page always returns to the collapsed layout. The SMS
        /// baseline and the working copy are then both taken again from the shared account.
        /// </summary>
        protected override void OnAppearing()
        {
            ShowUI();

            // Set the values of our account type - not bound!
            _notifyPhoneInitialValue = AccountManager.Instance.Account.NotifyPhone;
            Account.CopyOwnProperties<AppRegisterResponseModel>(AccountManager.Instance.Account);
        }

        // ---------------------------------------------------------------------
        protected void ShowUI(bool expand = false)
        {
            // The result of CheckSignedIn is ignored here, so the expanded sections are still
            // shown if the user stays signed out.
            if (expand && !AccountManager.Instance.Account.IsSignedIn)
            {
                AccountManager.Instance.Account.CheckSignedIn(this);
            }

            // Without clearing first, repeated calls would add the same sections again.
            tableRoot.Clear();

            if (!expand)
            {
                tableRoot.Add(secExpand);
            }
            else
            {
                tableRoot.Add(secExpanded);
                tableRoot.Add(secNotifSettings);
                tableRoot.Add(secUserSettings);
            }

            // Sign-in status is read on each call, so the actions section appears or disappears
            // only when ShowUI runs again.
            if (AccountManager.Instance.Account.IsSignedIn)
                tableRoot.Add(secUserActions);

            tableRoot.Add(secDeviceSettings);
        }


        /// <summary>
        /// The non-short-circuit &amp; runs every check, so each blank field gets its own toast.
        /// For example, a blank Email and Last Name give two toasts and a false result.
        /// </summary>
        protected bool Validate()
        {
            var valid =
                true
                & ValidateNotBlank(Account.Email, "Email")
                & ValidateNotBlank(Account.FirstName, "First Name")
                & ValidateNotBlank(Account.LastName, "Last Name")
                ;

            return valid;
        }

        /// <summary>
        /// Null and empty strings fail; a value made only of whitespace passes.
        /// </summary>
        protected bool ValidateNotBlank(string val, string label)
        {
            if (string.IsNullOrEmpty(val))
            {
                (new Toaster()).Notify(Config.SETTINGS_LBL, label + " must not be blank.");
                return false;
            }
            else
            {
                return true;
            }
        }



        // ---------------------------------------------------------------------
        protected void BuildUI()
        {
            // Same instance as Account; the cells below set it as their explicit binding context.
            var acct = Account;
            // Taken again from the real account on each appearance; the SMS check below compares
            // against this value.
            _notifyPhoneInitialValue = Account.NotifyPhone;

            // With editable true, the binding added below makes the cell enabled only while
            // IsSignedInAndNotStaff holds.
            EntryCell _emailEntry = new EntryCell
            {
                BindingContext = acct,
                Placeholder = "Email Address",
                Keyboard = Keyboard.Email,
                IsEnabled = editable,
            };

            _emailEntry.SetBinding(EntryCell.TextProperty, "Email", BindingMode.TwoWay);

            if (editable)
            {
                _emailEntry.SetBinding(Cell.IsEnabledProperty, "IsSignedInAndNotStaff", BindingMode.OneWay);
            }

            _firstNameEntry = new EntryCell
            {
                BindingContext = acct,
                Placeholder = "First Name",
                IsEnabled = editable,
            };

            _firstNameEntry.SetBinding(EntryCell.TextProperty, "FirstName", BindingMode.TwoWay);
            if (editable)
            {
                _firstNameEntry.SetBinding(Cell.IsEnabledProperty, "IsSignedIn", BindingMode.OneWay);
            }

            _lastNameEntry = new EntryCell
            {
                BindingContext = acct,
                Placeholder = "Last Name",
                IsEnabled = editable,
            };

            _lastNameEntry.SetBinding(EntryCell.TextProperty, "LastName", BindingMode.TwoWay);
            if (editable)
            {
                _lastNameEntry.SetBinding(Cell.IsEnabledProperty, "IsSignedIn", BindingMode.OneWay);
            }

            // The selected item binds two-way to NotifyEmailObj and is shown by its Label. The
            // picker has no explicit context, so it binds through the page's context.
            Picker emailPicker = new Picker
                {
                    ItemsSource = NotifyEmailObj.All,
                    ItemDisplayBinding = new Binding("Label"),
                };

            emailPicker.SetBinding(Picker.SelectedItemProperty, "NotifyEmailObj", BindingMode.TwoWay);
            emailPicker.SetBinding(VisualElement.IsEnabledProperty, "IsSignedIn", BindingMode.OneWay);
            _emailPickerCell = new PickerCell
            {
                Picker = emailPicker
            };

            Picker phonePicker = new Picker
                {
                    ItemsSource = NotifyPhoneObj.All,
                    ItemDisplayBinding = new Binding("Label"),
                };

            phonePicker.SetBinding(Picker.SelectedItemProperty, "NotifyPhoneObj", BindingMode.TwoWay);
            phonePicker.SetBinding(VisualElement.IsEnabledProperty, "IsSignedIn", BindingMode.OneWay);
            phonePicker.Title = "SMS Text Options";
            _phonePickerCell = new PickerCell
            {
                Picker = phonePicker
            };

            // Example: baseline "0", the user picks "1" on a phone. Compare("1","0") is above 0
            // and "1" differs from "0", so an alert is shown and NotifyPhone goes back to "0". On
            // a tablet nothing is reverted.
            phonePicker.SelectedIndexChanged += (sender, e) => {
                // Any phone channel above "0" that differs from the captured value is reverted on
                // a phone device. Compare is a culture string compare, so "10" sorts below "2"; a
                // null NotifyPhone sorts first.
                if (string.Compare(Account.NotifyPhone, "0") > 0 && string.Compare(Account.NotifyPhone, _notifyPhoneInitialValue) != 0 && Xamarin.Essentials.DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    App.RootPage.DisplayAlert("SMS Text Notifications", "SMS text messages are only intended for users who do not have an iPhone or Android phone.", "OK");
                    Account.NotifyPhone = _notifyPhoneInitialValue;
                }
            };

            // Enabled only while IsSignedIn; the binding below is its sole enabled setting.
            EntryCell _phoneEntry = new EntryCell
            {
                BindingContext = acct,
                Placeholder = "Mobile Phone"
            };

            _phoneEntry.SetBinding(EntryCell.TextProperty, "Phone", BindingMode.TwoWay);
            _phoneEntry.SetBinding(Cell.IsEnabledProperty, "IsSignedIn", BindingMode.OneWay);

            // Category Picker
            var catPicker = new Picker
                {
                    ItemsSource = Config.CUSTOM1_OPTS,
                    ItemDisplayBinding = new Binding("Item2"),
                };

            catPicker.SetBinding(Picker.SelectedItemProperty, "SelectedCategoryObj", BindingMode.TwoWay);
            catPicker.IsEnabled = false;
            catPicker.SetBinding(Picker.IsVisibleProperty, "HasCustom1", BindingMode.OneWay);
            _categoryPickerCell = new PickerCell
            {
                Picker = catPicker
            };

            // Locale Picker
            var localePicker = new Picker
                {
                    ItemsSource = LocaleObj.All,
                    ItemDisplayBinding = new Binding("Label"),
                };

            localePicker.SetBinding(Picker.SelectedItemProperty, "SelectedLocaleObj", BindingMode.TwoWay);
            localePicker.SetBinding(VisualElement.IsEnabledProperty, "IsSignedIn", BindingMode.OneWay);
            _localePickerCell = new PickerCell
            {
                Picker = localePicker
            };

            // Order of the account section: email, first name, last name, category, then the save
            // button.
            secUserSettings = new TableSection("Account");
            secUserSettings.Add(_emailEntry);
            secUserSettings.Add(_firstNameEntry);
            secUserSettings.Add(_lastNameEntry);

            secUserSettings.Add(_categoryPickerCell);

            // CheckSignedIn comes first, and && stops there, so no validation toasts appear while
            // signed out. CopyAll must run before SaveAccount, or the old values would be saved.
            var saveButton = new ButtonCell("Save Changes", (sender, args) =>
            {
                // Validate
                if (AccountManager.Instance.Account.CheckSignedIn(this) && Validate())
                {
                    AccountManager.Instance.Account.CopyAll(Account);
                    AccountManager.Instance.SaveAccount();
                }
            });
            secUserSettings.Add(saveButton);

            secUserActions = new TableSection("Account Actions");

            // Signs out only after confirmation; Cancel leaves everything as it was.
            secUserActions.Add(new ButtonCell("Sign Out", async (sender, args) =>
            {
                if (await DisplayAlert("Are you sure?", "You will be signed out.", AppResources.OK, AppResources.Cancel))
                {
                    await AccountManager.UserLogoutAsync();
                }
            }));

            // Pushes onto Shell.Current.Navigation, while "Delete Account" goes through OpenPage
            // instead.
            secUserActions.Add(new ButtonCell("View My Data", async (sender, args) =>
            {
                if (AccountManager.Instance.Account.CheckSignedIn(this))
                    await Shell.Current.Navigation.PushAsync(new WebViewModalPage("https://service.example/user/export", "View My Data"));
            }));

            secUserActions.Add(new ButtonCell("Delete Account", (sender, args) =>
            {
                if (AccountManager.Instance.Account.CheckSignedIn(this))
                    OpenPage(new WebViewModalPage(URL_DELETE_USER, "Delete Account"));
            }));

            // Notification section order: locale picker when its condition holds, then the email
            // picker, the SMS picker and the phone entry.
            secNotifSettings = new TableSection("Notifications");

            // LOCALES_JSON_STR is "{}", of length 2, so this condition is false and the locale picker
            // is not added.
            if (Config.LOCALES_JSON_STR.Length > 2)
            {
                secNotifSettings.Add(_localePickerCell);
            }

            secNotifSettings.Add(_emailPickerCell);
            secNotifSettings.Add(_phonePickerCell);
            secNotifSettings.Add(_phoneEntry);

            // The button opens this app's page in the system Settings through Xamarin.Essentials
            // AppInfo.ShowSettingsUI.
            secDeviceSettings = new TableSection("Device Settings");

            secDeviceSettings.Add(new ButtonCell("Push Notifications", (sender, args) =>
            {
                Xamarin.Essentials.AppInfo.ShowSettingsUI();
            }));

            secDeviceSettings.Add(new ViewCell
            {
                View = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = "This will take you to the Settings app, where you can change your push notification settings for this device.",
                            Margin = 15,
                            FontSize = 11,
                            TextColor = Color.DarkGray,                            
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            LineBreakMode = LineBreakMode.WordWrap
                        }
                    }
                }
            });

            // This button is the only caller of ShowUI(true), so it is the only way into the
            // expanded layout.
            secExpand = new TableSection("Account / Notifications");

            secExpand.Add(new ButtonCell("View / Change Settings >", (sender, args) => { ShowUI(true); }));


            secExpanded = new TableSection("Account / Notifications");
            secExpanded.Add(new ViewCell
            {
                View = new Label
                {
                    Text = "Tap \"Save Changes\" below when done.", HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0.0), Padding=5, TextColor = Xamarin.Forms.Color.DarkGray,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                }
            });

            // Created last and left empty; ShowUI fills it.
            tableRoot = new TableRoot();

            var tableView = new TableView
			{
				Intent = TableIntent.Settings,
                Root = tableRoot,

				Margin = 0,
			};

			Content = tableView;
        }
    }
}
