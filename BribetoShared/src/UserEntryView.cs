/*
 * Builds a grouped list page of entries taken from the bound view model's entry manager. An Add
 * toolbar button opens the create page, and tapping a row opens the edit page. A status label
 * shows instruction text while the manager reports no entries. Subclasses must set a
 * UserEntryViewModel as the binding context before calling Init, because Init reads the manager
 * from it.
 */
using NodaTime;
using Xamarin.Forms;

namespace Bribeto.Shared
{
	public class UserEntryView : BaseView
	{
		protected UserEntryViewModel _viewModel => BindingContext as UserEntryViewModel;

		/// <summary>
		/// Subclasses override these factories to open their own create and edit pages from the
		/// same list.
		/// </summary>
		protected virtual Page GetNewEntryView() => new NewUserEntryView(_viewModel);
		protected virtual Page GetEntryDetailsView(UserEntryModel entry) => new UserEntryDetailsView(entry, _viewModel);

		protected virtual string GetInstructionText() => GetInstructionText("item");

		protected string GetInstructionText(string itemName) => $"Tap \"+\" to add {itemName}.";

		protected bool _grouped = true;

		protected void Init() {
			var addBtn = new ToolbarItem {
				Text = "Add",
				IconImageSource = "add.png",
				Priority = 0
			};
			addBtn.Clicked += (sender, e) => {
                // The create page opens only for a signed-in account. Staff still get in, but see
                // a note that their entries are not shared with other users.
                if(AccountManager.Instance.Account.CheckSignedIn(this, true)) {
                    Navigation.PushAsync(GetNewEntryView(), App.UseAnimation());
                    if(AccountManager.Instance.Account.IsStaff == true) {
                        DisplayAlert("Note to staff:", "This feature is designed for students. Anything you enter here will not be visible to other users.", App.Xlate("OK"));
                    }
                }
			};
			ToolbarItems.Add(addBtn);

			StackLayout listStackLayout = new StackLayout {
				Orientation = StackOrientation.Vertical
			};
			var template = new DataTemplate(typeof(ListUserEntryCell));
			var listView = new ListView {
				HasUnevenRows = true
			};
			var app = DependencyService.Get<IXAppInfo>();
			listView.ItemsSource = _viewModel.userEntryManager.GetEnumerable();
			listView.IsGroupingEnabled = _grouped;
			listView.GroupHeaderTemplate = new DataTemplate(typeof(UserEntryListHeaderCell));
			listView.ItemTemplate = template;
			listView.ItemTapped += (sender, e) => {
				// SelectedItem is cleared after navigation, so tapping the same row again selects
				// it again and opens the page again.
				Navigation.PushAsync(GetEntryDetailsView(listView.SelectedItem as UserEntryModel), App.UseAnimation());
				listView.SelectedItem = null;
			};

			listStackLayout.Children.Add(listView);

			ActivityIndicator activityIndicator = new ActivityIndicator {
				Color = Config.COLOR_THEME
			};

			activityIndicator.IsEnabled = true;
			activityIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
			activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

			LayoutWithStatus layoutWithStatus = new LayoutWithStatus(0.5);
			layoutWithStatus.AddFullView(listStackLayout);
			layoutWithStatus.AddCentered(activityIndicator, 0.5, 0.5);
			layoutWithStatus.CompleteSetup();
			layoutWithStatus.StatusLabel.HorizontalTextAlignment = TextAlignment.Center;
			layoutWithStatus.StatusLabel.Text = GetInstructionText();
			// Binding to the view model's ManagerWithIsEmpty.IsEmpty shows the instructions only
			// while there are no entries.
			layoutWithStatus.StatusLabel.SetBinding(IsVisibleProperty, "ManagerWithIsEmpty.IsEmpty");
			Content = layoutWithStatus;
		}

	}
}
