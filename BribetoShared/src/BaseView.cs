/*
 * Base content page that binds its title to the binding context's Title and turns on the iOS safe
 * area. It also gives push and pop helpers that pass App.UseAnimation() to each navigation call.
 * The static AddCommonToolbarItems builds a Dashboard item for staff accounts and a Help item that
 * navigates through Shell. The instance overload keeps the Dashboard item in _btnDashboard.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using Bribeto.SharedResources;
using System.Collections.Generic;

namespace Bribeto.Shared
{
	public class BaseView : ContentPage
	{
        protected BindableToolbarItem _btnDashboard;

		public BaseView()
		{
			SetBinding(TitleProperty, new Binding("Title"));
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
		}

		public Task<Xamarin.Forms.Page> PopAsync()
		{
			return Navigation.PopAsync(App.UseAnimation());
		}

		public Task PopToRootAsync()
		{
			return Navigation.PopToRootAsync(App.UseAnimation());
		}

		public void OpenPage(ContentPage child)
        {
            OpenPage(Navigation, child);
        }

		public static void OpenPage(INavigation nav, ContentPage child)
        {
            // The push is not awaited, so OpenPage returns before navigation finishes; the
            // returned task is handed to FireAndForgetSafeAsync.
            nav.PushAsync(child, App.UseAnimation()).FireAndForgetSafeAsync(null);
        }

        public void AddCommonToolbarItems()
        {
            _btnDashboard = BaseView.AddCommonToolbarItems(this);
        }

		public static BindableToolbarItem AddCommonToolbarItems(Page page)
		{
			IList<ToolbarItem> toolbarItems = page.ToolbarItems;

            BindableToolbarItem dashboardItem = null;

			ToolbarItem helpItem = null;

			dashboardItem = new BindableToolbarItem() { IconImageSource = "dashboard.png", Text = "Dashboard", Priority = -3};
			dashboardItem.Parent = page;
			dashboardItem.BindingContext = AccountManager.Instance.Account;
			// The item is added to the page only if the account is staff when this method runs;
			// once added, this one-way binding follows later changes to IsStaff.
			dashboardItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "IsStaff", mode: BindingMode.OneWay);

			dashboardItem.Clicked += (sender, e) =>
			{
				page.Navigation.PushModalAsync(new BrandedNavigationPage(new WebViewModalPage($"https://portal.example/dashboard/?in_app", AppResources.Dashboard)));
			};

			if (AccountManager.Instance.Account.IsStaff == true)
			{
				toolbarItems.Add(dashboardItem);
			}

			helpItem = new Xamarin.Forms.ToolbarItem() { IconImageSource = "apphelp.png", Text = "Help", Priority = -2 };
			toolbarItems.Add(helpItem);
			helpItem.Clicked += (sender, e) => {
				Xamarin.Forms.Shell.Current.GoToAsync("help");
			};

            // Returned even when it was not added to the toolbar, so callers always get a non-null
            // item.
            return dashboardItem;
		}
	}
}
