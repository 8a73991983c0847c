/*
 * Builds a school home page: a header row with the logo and an account-bound headline, an account
 * row with a sign-in status button and icons for user settings and the hall pass, and then the
 * inherited facility content from base.BuildUI(true). The constructor passes a null facility, so
 * AddLinksAsync first loads the default facility from the database under App.DbLock and only then
 * delegates to the base. HasNews reports no news to the base view. Every tap handler navigates
 * through Shell.Current, apart from web headlines, which push a NestingWebViewPage.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class SchoolDetailsView : FacilityDetailsViewForSchool
    {
        /// <summary>
        /// Facility starts as null here, which is why AddLinksAsync has to look it up before the
        /// base can add links.
        /// </summary>
        public SchoolDetailsView() : base(null, new DefaultFacilityViewModel())
        {
            Title = "Maplewood Owls";
            AddCommonToolbarItems();
        }

        protected override bool HasNews()
        {
            return false;
        }

        protected override async Task AddLinksAsync()
        {
            // This branch runs when no facility was supplied, as with this constructor, and stops
            // running once the lookup has set Facility.
            if (Facility == null)
            {
                try
                {
                    // Only the query and the assignment run under the shared database lock;
                    // base.AddLinksAsync runs after the lock is released.
                    using (await App.DbLock.LockAsync())
                    {
                        // FirstAsync on an empty result throws InvalidOperationException, which
                        // the first catch below treats as the default facility not existing yet.
                        var f = await App.DbConnection.Table<FacilityModel>().Where(x => x.Id == Config.DEFAULT_FACILITY_ID).FirstAsync();
                        Facility = f;
                    }
                    // Exceptions from the base call reach the same handlers, so an
                    // InvalidOperationException raised there is also logged as "no Facility yet".
                    await base.AddLinksAsync();
                }
                catch (System.InvalidOperationException)
                {
                    System.Console.WriteLine("SchoolDetailsView.AddLinksAsync: no Facility yet...");
                    // Returning leaves the page without links, and nothing here retries the
                    // lookup.
                    return;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("SchoolDetailsView.AddLinksAsync: " + e.GetBaseException().Message);
                    return;
                }
            }
            else
                await base.AddLinksAsync();
        }

        protected override View BuildUI(bool deferAddLinks = false)
        {
            View view = null;

            // Converts the screen height from pixels to device-independent units, for example 1920
            // pixels at density 3.0 gives 640.
            var height = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height / Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
            System.Console.WriteLine($"Height/Density: {height}");
            // Small screens scale the logo to a tenth of their height and others get a fixed 100:
            // a height of 500 gives 50, and 640 gives 100.
            var icon_size = height < 550 ? height / 10 : 100;
            var margin = 5;
            var nav_width = 70;

            var logo = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                HeightRequest = icon_size,
                WidthRequest = icon_size,
                Margin = 0,
                Source = Config.ICON_IMAGESOURCE
            };
            AutomationProperties.SetIsInAccessibleTree(logo, true);
            AutomationProperties.SetName(logo, "app logo");

            // The headline's height is the logo size plus the Frame margin on both sides, for
            // example 100 + 2*5 = 110, so the label spans the full header row.
            var lblHeadline = new Label
            {
                TextColor = Config.COLOR_TEXT_HEADLINE,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = icon_size + 2*margin,
                Padding = margin
            };
            lblHeadline.SetBinding(Label.TextProperty, "Headline", BindingMode.OneWay);
            // The headline text follows the Headline property of this Account object through a
            // one-way binding.
            lblHeadline.BindingContext = AccountManager.Instance.Account;
            var headlineTap = new TapGestureRecognizer();
            headlineTap.Tapped += async (s, e) =>
            {
                try
                {
                    // An empty or null URL falls back to the absolute Shell route "///calendar".
                    var url = AccountManager.Instance.Account.HeadlineUrl;
                    if (String.IsNullOrEmpty(url))
                        url = "///calendar";
                    // Any URL beginning with "http", including https, opens in an in-app web page
                    // titled with the headline text, and everything else is treated as a Shell
                    // route.
                    if (url.StartsWith("http"))
                        await Navigation.PushAsync(new NestingWebViewPage(url, lblHeadline.Text), App.UseAnimation());
                    else
                        await Shell.Current.GoToAsync(url);
                }
                catch (Exception ex)
                {
                    // Navigation failures are only written to the console, and the tap otherwise
                    // does nothing.
                    Console.WriteLine(ex.GetBaseException().Message);
                }
            };
            lblHeadline.GestureRecognizers.Add(headlineTap);

            var btnAccountStatus = new Button
            {
                TextColor = Config.COLOR_ACTIVE,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = nav_width,
                Padding = 2,
                BackgroundColor = Color.Transparent
            };
            btnAccountStatus.Clicked += (sender, e) =>
            {
                try
                {
                    // Signed-in users go to user settings, and everyone else goes to the sign-in
                    // route.
                    Shell.Current.GoToAsync(AccountManager.Instance.Account.IsSignedIn ? "usersettings" : "signin");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("lblAccountStatus.Clicked: {0}", ex.GetBaseException().Message);
                }
            };
            // The button text comes from the account's FullName, passed through
            // SignInStatusConverter.
            btnAccountStatus.SetBinding(Button.TextProperty, "FullName", BindingMode.OneWay, new SignInStatusConverter());
            btnAccountStatus.BindingContext = AccountManager.Instance.Account;

            var iconUserSettings = new TintedImage()
            {
                Source = "usersettings.png",
                WidthRequest = nav_width,
                BackgroundColor = Color.Transparent,
                TintColor = Config.COLOR_ACTIVE,
                Margin = 12,
                HorizontalOptions = LayoutOptions.End
            };
            var userSettingsTap = new TapGestureRecognizer();
            // Tinting the icon grey and disabling it gives visible feedback, and the 200 ms delay
            // lets the grey state render before navigation starts.
            userSettingsTap.Tapped += async (s, e) => {
                iconUserSettings.TintColor = Color.Gray;
                iconUserSettings.IsEnabled = false;
                await Task.Delay(200);

                await Shell.Current.GoToAsync("usersettings");

                // The normal tint and enabled state come back only after GoToAsync completes.
                iconUserSettings.TintColor = Config.COLOR_ACTIVE;
                iconUserSettings.IsEnabled = true;
            };
            iconUserSettings.GestureRecognizers.Add(userSettingsTap);

            var iconHallPass = new TintedImage()
            {
                IsVisible = true,
                Source = "hallpass.png",
                WidthRequest = nav_width,
                BackgroundColor = Color.Transparent,
                TintColor = Config.COLOR_ACTIVE,
                Margin = 12,
                HorizontalOptions = LayoutOptions.End
            };
            var hallPassTap = new TapGestureRecognizer();
            // This handler uses the same grey, disable, delay, navigate and restore sequence as
            // the user settings icon, but targets the "hallpass" route.
            hallPassTap.Tapped += async (s, e) => {
                iconHallPass.TintColor = Color.Gray;
                iconHallPass.IsEnabled = false;
                await Task.Delay(200);

                await Shell.Current.GoToAsync("hallpass");

                iconHallPass.TintColor = Config.COLOR_ACTIVE;
                iconHallPass.IsEnabled = true;
            };
            iconHallPass.GestureRecognizers.Add(hallPassTap);

            // The children stack top to bottom: a grey divider, the header row, an accent line,
            // the 60-unit account row, another accent line, then the base facility content.
            view = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                Children =
                {
                    new BoxView
                    {
                        Color = Color.LightGray,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        Margin = 0
                    },

                    // top of the app
                    new StackLayout
                    {
                        Margin = 0,
                        Padding = 0,
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Config.COLOR_HEADLINE_BKGND,
                        Children =
                        {
                            new Frame
                            {
                                // The Frame clips the logo to rounded corners, and its margin is
                                // the one the headline height allows for.
                                Padding = 0,
                                Margin = margin,
                                CornerRadius = 5,
                                IsClippedToBounds = true,
                                HasShadow = false,
                                Content = logo
                            },
                            lblHeadline
                        }
                    },

                    new BoxView
                    {
                        Color = Config.COLOR_ACTIVE,
                        Margin = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1
                    },

                    new StackLayout
                    {
                        Margin = 0,
                        Padding = 0,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Fill,
                        HeightRequest = 60,
                        BackgroundColor = Config.COLOR_ACCOUNTROW_BKGND,
                        Children = {
                            btnAccountStatus,
                            iconUserSettings,
                            iconHallPass
                        }
                    },

                    new BoxView
                    {
                        Color = Config.COLOR_ACTIVE,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        Margin = 0
                    },
                    
                    // main content
                    base.BuildUI(true)
                }
            };

            return view;
        }
    }
}
