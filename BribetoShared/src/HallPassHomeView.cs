/*
 * Builds the hall pass home screen: a 60-unit toolbar row with an account status button, a
 * staff-only QR code button and a user settings button, then a one-unit divider, then a
 * HallPassContentView below. The constructor adds the common toolbar items before building the
 * content. The account-bound controls take AccountManager.Instance.Account once, at build time.
 */
using System;
using Bribeto.Shared;

using ReactiveUI.XamForms;

using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class HallPassHomeView : BaseView
    {
        /// <summary>
        /// Assigned only inside BuildUI, so it is null until the constructor has called BuildUI.
        /// </summary>
        protected HallPassContentView HallPassView;

        public HallPassHomeView()
        {
            Title = "Northside Owls";

            this.AddCommonToolbarItems();
            Content = BuildUI();
        }


        protected View BuildUI()
        {
            var stackMain = new StackLayout()
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0
            };

            var stackTools = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 60d,
                Margin = 0d,
                Padding = 0d
            };

            // Image above text with zero spacing; both icon buttons share this layout and the
            // 70-unit width.
            var k_layout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0);

            int k_width = 70;

            // Despite its name this is a button showing sign-in status as text; FillAndExpand
            // gives it whatever width the two fixed 70-unit icon buttons leave.
            var lblAccountStatus = new Button
            {
                TextColor = Config.COLOR_ACTIVE,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = k_width,
                Padding = 2,
            };

            // Signed-in users go to the user settings route, others to sign-in. GoToAsync is not
            // awaited, so the catch only sees errors raised before a task is returned, such as
            // reading a null Account.
            lblAccountStatus.Clicked += (sender, e) =>
            {
                try
                {
                    switch (AccountManager.Instance.Account.IsSignedIn)
                    {
                        case true:
                            Shell.Current.GoToAsync("usersettings");
                            break;
                        case false:
                            Shell.Current.GoToAsync("signin");
                            break;
                    }
                } catch ( Exception ex)
                {
                    Console.WriteLine("lblAccountStatus.Clicked: {0}", ex.GetBaseException().Message);
                }
            };

            stackTools.Children.Add(lblAccountStatus);

            // FullName runs through SignInStatusConverter to form the text; the binding follows
            // changes on this Account object, not a later replacement of
            // AccountManager.Instance.Account.
            lblAccountStatus.SetBinding(Button.TextProperty, "FullName", BindingMode.OneWay, converter: new SignInStatusConverter());
            lblAccountStatus.BindingContext = AccountManager.Instance.Account;

            var btnUserSetttings = new Button
            {
                ImageSource = "usersettings.png",
                ContentLayout = k_layout,
                WidthRequest = k_width,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Padding = 0,
                Margin = 0
            };

            btnUserSetttings.Clicked += (sender, e) =>
            {
                Shell.Current.GoToAsync("usersettings");
            };

            var btnSettings = new Button
            {
                ImageSource = "qrcode.png",
                ContentLayout = k_layout,
                WidthRequest = k_width,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Padding = 0,
                Margin = 0
            };

            btnSettings.BindingContext = AccountManager.Instance.Account;

            // Shown only while IsStaff is true, updating if that property raises change
            // notifications.
            btnSettings.SetBinding(Button.IsVisibleProperty, nameof(AccountModel.IsStaff), BindingMode.OneWay);

            // Pushes a WebViewPage on App.Navigation instead of using a Shell route like the other
            // buttons.
            btnSettings.Clicked += async (sender, e) =>
            {
                await App.Navigation.PushAsync(new WebViewPage("https://school.example/user/hallpass_auth_qrcode", null));
            };

            // Add order sets left-to-right placement: status, QR code, user settings.
            stackTools.Children.Add(btnSettings);

            stackTools.Children.Add(btnUserSetttings);

            stackMain.Children.Add(stackTools);

            stackMain.Children.Add(new BoxView
            {
                Color = Config.COLOR_ACTIVE,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Margin = 0
            });

            HallPassView = new HallPassContentView();

            stackMain.Children.Add(HallPassView);

            return stackMain;
        }

    }
}
