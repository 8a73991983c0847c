/*
 * Builds a ReactiveUI-aware settings page as a TableView. One section has a button that opens the
 * system Settings app, with a label explaining it. A second "Shared Device" section holding a
 * one-way switch is added only when Config.HAS_INACTIVITY_SIGNOUT is set. The constructor creates
 * the view model, which is exposed both typed and through IViewFor via a bindable property. Each
 * time the page appears, it asks the view model whether a calendar exists and syncs CalendarSwitch
 * to the answer on the main thread.
 */
using System;
using Xamarin.Forms;
using ReactiveUI;
using ReactiveUI.XamForms;
using Bribeto.SharedResources;
using Plugin.Calendars;

namespace Bribeto.Shared
{
    public class DeviceSettingsPage : ContentPage, IViewFor<DeviceSettingsViewModel>, IActivatableView
    {
        protected ReactiveSwitchCell<DeviceSettingsViewModel> CalendarSwitch;
        /// <summary>
        /// Backs ViewModel; the default is null and binding is one-way.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
            nameof(ViewModel),
            typeof(DeviceSettingsViewModel),
            typeof(DeviceSettingsPage),
            default(DeviceSettingsViewModel),
            BindingMode.OneWay);
        public DeviceSettingsViewModel ViewModel
        {
            get { return (DeviceSettingsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        
        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast means assigning an object of another type throws InvalidCastException.
            set => ViewModel = (DeviceSettingsViewModel)value;
        }

        public DeviceSettingsPage()
        {
            this.Title = "Device Settings";
            // Created here so OnAppearing can call ViewModel without a null check.
            this.ViewModel = new DeviceSettingsViewModel();
            
            var root = new TableRoot
            {
                new TableSection("Settings App")
                {
                    new ButtonCell("Push Notifications"
                        , new EventHandler((object sender, EventArgs args) =>
                            Xamarin.Essentials.AppInfo.ShowSettingsUI()))
                    , new ViewCell()
                        {
                            View = new StackLayout()
                            {
                                Children = 
                                {
                                    new Label()
                                            {
                                                Text = "This will take you to the Settings app, where you can change your push notification settings for this device.",
                                                FontSize = 11.0,
                                                TextColor = Color.DarkGray,
                                                LineBreakMode = LineBreakMode.WordWrap,
                                                Margin = 15.0,
                                                VerticalOptions = LayoutOptions.FillAndExpand,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                            },
                                 }
                            }
                        }
                }
            };


            if (Config.HAS_INACTIVITY_SIGNOUT)
            {
                // Once DeviceIsShared is true, the switch starts on and disabled, so it cannot be
                // turned back off. Otherwise it starts off and enabled.
                var inactivitySignoutSwitch = new SwitchCell
                {
                    BindingContext = AccountManager.Instance.Account,
                    Text = "Shared Device:",
                    On = Settings.DeviceIsShared,
                    IsEnabled = !Settings.DeviceIsShared
                };

                // Setting On to false on cancel raises OnChanged again. The On check at the top
                // makes that second call do nothing.
                inactivitySignoutSwitch.OnChanged += async (object sender, ToggledEventArgs e) =>
                {
                    if (inactivitySignoutSwitch.On)
                    {
                        var answer = await DisplayAlert("Shared Device",
                            "Only use this setting if you share this device with other users." +
                            "\nYou will be automatically signed out when the app is not being used." +
                            "\nYou CANNOT UNDO this setting. You will have to uninstall and reinstall the app!" +
                            "\nAre you sure you want to use this setting?", AppResources.OK, AppResources.Cancel);

                        // Confirming persists the flag and locks the switch. Cancelling flips it
                        // back off.
                        if (answer)
                        {
                            Settings.DeviceIsShared = true;
                            inactivitySignoutSwitch.IsEnabled = false;
                        }
                        else
                            inactivitySignoutSwitch.On = false;
                    }
                };

                // Added after the first section, so it appears below the Settings App section.
                root.Add(new TableSection("Shared Device")
                {
                    new TextCell() { Detail = "Is this device shared with other users?" }
                    , inactivitySignoutSwitch
                });
            }

            var tableView = new TableView
            {
                Intent = TableIntent.Settings,
                Root = root
            };

            Content = new StackLayout { Children = { tableView } };
        }
        
        protected override void OnAppearing()
        {
            // The continuation may run off the main thread, which is why the switch update is
            // posted with BeginInvokeOnMainThread.
            ViewModel.DoesCalendarExist().ContinueWith(task =>
            {
                // A faulted check is only logged and leaves the switch as it was.
                if (task.IsFaulted)
                {
                    Console.WriteLine($"CheckCalendarEnabled {task.Exception}");
                }
                else if (CalendarSwitch.On != task.Result)
                {
                    Console.WriteLine($"CheckCalendarEnabled CHANGED");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CalendarSwitch.On = task.Result;
                    });
                }            
            });
        }

    }
}
