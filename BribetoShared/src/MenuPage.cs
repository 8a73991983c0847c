/*
 * Builds the slide-out menu: a logo image above a list of HomeMenuItem rows, each tap handed to
 * the owning HomeView's NavigateAsync. Rows get sequential Ids at construction, and each Id also
 * serves as an insert position (Id − 1) when a UserChangedEvent reshuffles the list. On that event
 * the account row is retitled, sign-in and sign-out swap in the same slot, and the dashboard row
 * appears only for signed-in staff. Each configured top link gets a row, and its name is kept in
 * TopMenuLinks for HomeView to resolve. On short phone layouts the logo is hidden.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using ReactiveUI;
using Bribeto.Shared.Events;
using ModernHttpClient;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Globalization;
using System.Collections.ObjectModel;
using SQLite;
using Bribeto.SharedResources;

namespace Bribeto.Shared
{
    /// <summary>
    /// Separate type for the menu list; it adds nothing to ListView.
    /// </summary>
    public class ListViewMenu : ListView
    {
        public ListViewMenu()
        {
        }
    }

    /// <summary>
    /// Brand payload from the portal: an icon URL and a background color string, read from
    /// snake_case JSON keys.
    /// </summary>
    [JsonObject]
    public class BrandResponse
    {
        [JsonProperty("icon_url")]
        public string IconUrl { get; set; }
        [JsonProperty("background_color")]
        public string BackgroundColor { get; set; }
    }

    public class MenuPage : ContentPage
    {
        /// <summary>
        /// Owning shell; taps and post-sign-in redirects navigate through it.
        /// </summary>
        HomeView root;
		/// <summary>
		/// Live source for the list; adding or removing items here changes the rows shown.
		/// </summary>
		ObservableCollection<HomeMenuItem> menuItems;
		protected ListView menuListView;
        protected AbsoluteLayout logoLayout;
        protected Image image;

		public HomeMenuItem MenuItemSignIn;
		public HomeMenuItem MenuItemSignOut;
		public HomeMenuItem MenuItemAccount;
        public HomeMenuItem MenuItemDashboard;

        /// <summary>
        /// Link names in the order Config.TOP_MENU_LINKS enumerates them; HomeView indexes this
        /// list by a link's offset from TopLink1.
        /// </summary>
        public List<string> TopMenuLinks = new List<string>();

        public MenuPage(HomeView root)
        {
            this.root = root;
            BindingContext = new BaseViewModel();
            Title = "Menu";
            IconImageSource = "slideout.png";

            MessageBus.Current.Listen<UserChangedEvent>().Subscribe(sender => UserChangeEventHandler(sender));

            var menuListTemplate = new DataTemplate(typeof(ListImageCell));
            menuListTemplate.SetBinding(TextCell.TextProperty, "Title");

            menuListView = new ListViewMenu()
            {
                SeparatorColor = Config.COLOR_SEPARATOR,
                ItemTemplate = menuListTemplate,
                AutomationId = "menu_list"
            };

            // Ids run 1, 2, 3… in add order, so Id − 1 is a row's index when every row before it
            // is present. For example, with two config links, District gets 7, Settings 8,
            // sign-in/out 9, help 10 and dashboard 11.
            int id = 0;
            menuListView.ItemsSource = menuItems = new ObservableCollection<HomeMenuItem>();
            menuItems.Add(new HomeMenuItem { Id = ++id, Title = AppResources.Messages, MenuType = MenuType.Msg, ImageSource = "news.png" });
            menuItems.Add(new HomeMenuItem { Id = ++id, Title = AppResources.Calendar, MenuType = MenuType.Activity, ImageSource = "calendar.png" });
            menuItems.Add(new HomeMenuItem { Id = ++id, Title = App.Xlate ("Schools"), MenuType = MenuType.Classes, ImageSource = "classes.png" });
            menuItems.Add(new HomeMenuItem { Id = ++id, Title = App.Xlate ("Groups"), MenuType = MenuType.Groups, ImageSource = "groups.png" });

            // Each link takes the next MenuType after HallPass, so the first link gets HallPass +
            // 1, the second HallPass + 2, and so on.
            var topMenuLinksType = MenuType.HallPass;
            foreach (var keyUrl in Config.TOP_MENU_LINKS )
            {
                TopMenuLinks.Add(keyUrl.Key);
				menuItems.Add(new HomeMenuItem { Id = ++id, Title = App.Xlate (keyUrl.Key), MenuType = ++topMenuLinksType, ImageSource = "document.png" });
            }

			menuItems.Add (new HomeMenuItem { Id = ++id, Title = App.Xlate ("District"), MenuType = MenuType.Information, ImageSource = "information.png"});

			menuItems.Add (MenuItemAccount = new HomeMenuItem { Id = ++id, Title = Config.SETTINGS_LBL, MenuType = MenuType.Account, ImageSource = "settings_blk.png" });
			// Sign-in and sign-out share one Id, so whichever row is current always sits in the
			// same slot.
			var idSignInOut = ++id;
			MenuItemSignIn = new HomeMenuItem { Id = idSignInOut, Title = Config.SIGNIN_LBL, MenuType = MenuType.SignIn, ImageSource = "signin.png" };
			MenuItemSignOut = new HomeMenuItem { Id = idSignInOut, Title = AppResources.SignOut, MenuType = MenuType.SignOut, ImageSource = "signin.png"};
			menuItems.Add (MenuItemSignIn);
			menuItems.Add (new HomeMenuItem { Id = ++id, Title = AppResources.AppHelp, MenuType = MenuType.AppHelp, ImageSource = "apphelp.png" });
            // The dashboard row is created but not added here; its Id is last, so inserting it at
            // Id − 1 appends it once the rows before it are in place.
            MenuItemDashboard = new HomeMenuItem { Id = ++id, Title = AppResources.Dashboard, MenuType = MenuType.Dashboard, ImageSource = "dashboard.png" };

            // Starts with Messages selected, matching the stack HomeView shows first.
            menuListView.SelectedItem = menuItems[0];
            menuListView.ItemTapped += (object sender, ItemTappedEventArgs args) =>
            {
                // Ignores taps that carry no item.
                if (args.Item == null)
                    return;
                root.NavigateAsync(((HomeMenuItem)args.Item).MenuType);
            };

            menuListView.Opacity = 0.95;

            // iOS gets 18 units of top padding; other platforms get none.
            int titleBar = Device.RuntimePlatform == "iOS" ? 18 : 0;

            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(0, titleBar, 0, 0),
                Margin = 0,
                BackgroundColor = Config.COLOR_LOGO_BKGND
            };

            image = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit,
                Margin = 0,
                Source = GetIconImageSource(),
            };
            // Puts the logo in the accessibility tree with a spoken name.
            image.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            image.SetValue(AutomationProperties.NameProperty, "app logo");

            layout.Children.Add(image);

            menuListView.VerticalOptions = LayoutOptions.FillAndExpand;
            menuListView.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.Children.Add(menuListView);

            Content = layout;
        }

        public void BrandChangeEventHandler(object sender)
        {
        }

        /// <summary>
        /// Fetches the brand JSON and applies its icon, cached for one day, and its background
        /// color. Any failure, such as a bad color string or an invalid URL, restores the built-in
        /// logo and background.
        /// </summary>
        protected async Task BrandChangeEventHandlerAsync()
        {
            try
            {
                string jsonString = await App.restClient.GetStringAsync("https://portal.example/api/brand/unbranded");
                var data = JsonConvert.DeserializeObject<BrandResponse>(jsonString);

                Color backgroundColor = (Color)new ColorTypeConverter().ConvertFromInvariantString(data.BackgroundColor);
                image.Source = new UriImageSource()
                {
                    Uri = new Uri(data.IconUrl),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(1, 0, 0, 0)
                };
                Content.BackgroundColor = backgroundColor;
            }
            catch (Exception e1)
            {
                Console.WriteLine("EXCEPTION BrandChangeEventHandler: {0}", e1.Message);
                image.Source = GetIconImageSource();
                Content.BackgroundColor = Config.COLOR_LOGO_BKGND;
            }
        }

        /// <summary>
        /// Android loads the splash image from a drawable file path; every other platform uses the
        /// "SplashLogo" resource name.
        /// </summary>
        protected ImageSource GetIconImageSource()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return ImageSource.FromFile("res/drawable-xxhdpi/splash.png");
                default:
                    return ImageSource.FromFile("SplashLogo");
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // On phones, a height/width ratio under 1.3 hides the logo; for example, 800×400 in
            // landscape gives 0.5. Otherwise the logo height is three quarters of the width, so a
            // 400-wide page gives 300.
            if (Device.Idiom == TargetIdiom.Phone && (height / width) < 1.3)
            {
                image.HeightRequest = 0;
            }
            else
            {
                image.HeightRequest = width * 0.75;
            }
        }

        /// <summary>
        /// Reads the account before switching to the main thread; only exceptions thrown before
        /// that dispatch are caught by this try.
        /// </summary>
        public void UserChangeEventHandler(object sender)
        {
            try
            {
                AccountModel account = AccountManager.Instance.Account;
                Device.BeginInvokeOnMainThread(() =>
                {
					if (account.IsSignedIn) {
						MenuItemAccount.Title = account.FullName;
						// Sign-in completed while the sign-in stack was selected: pop that stack
						// to its root, then switch to the Classes stack on the main thread. A
						// faulted pop is only logged.
						if (root.lastMenuSelected == MenuType.SignIn) {
							root.Detail.Navigation.PopToRootAsync ().ContinueWith (task => {
								if (!task.IsFaulted) {
									Device.BeginInvokeOnMainThread (() => root.NavigateAsync (MenuType.Classes));
								} else {
									Console.WriteLine (task.Exception.GetBaseException ().Message);
								}
							}).ConfigureAwait(false);
						}
					}
					else {
						MenuItemAccount.Title = Config.SETTINGS_LBL;
					}
					// Removing and re-inserting puts the account row back at its fixed slot; for
					// example, Settings with Id 8 returns to index 7.
					menuItems.Remove(MenuItemAccount);
					menuItems.Insert(MenuItemAccount.Id-1, MenuItemAccount);

					// Both sign rows are removed first, and removing an absent item does nothing.
					// Then the row that matches the current state is inserted into the shared
					// slot.
					menuItems.Remove(MenuItemSignIn);
                    menuItems.Remove(MenuItemSignOut);

                    if (account.IsSignedIn)
                    {
                        menuItems.Insert(MenuItemSignOut.Id - 1, MenuItemSignOut);
                    }
                    else {
                        menuItems.Insert(MenuItemSignIn.Id - 1, MenuItemSignIn);
                    }

                    // Dashboard is removed on every change and re-added only for signed-in staff;
                    // as the last Id it lands at the end of the list.
                    menuItems.Remove(MenuItemDashboard);
                    if (account.IsSignedIn && account.IsStaff == true)
                    {
                        menuItems.Insert(MenuItemDashboard.Id - 1, MenuItemDashboard);
                    }
                });
            }
            catch (Exception e1)
            {
                Console.WriteLine("EXCEPTION HomeViewModel.UserChangeEventHandler: {0}", e1.Message);
            }
        }
    }
}
