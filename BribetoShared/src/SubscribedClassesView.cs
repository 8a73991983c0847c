/*
 * Lists the current account's classes or groups under group headers and opens a facility details
 * page for a tapped item. FacilityView holds the shared list, status and toolbar logic, while each
 * subclass supplies a title, a singleton view model and the view model for the subscribe page
 * reached from a toolbar gear. Items in the "Schools" category open FacilityDetailsViewForSchool,
 * and other items open FacilityDetailsView. The status label shows only while the proxy list is
 * empty, and its text is recomputed each time the page appears, based on sign-in state.
 */
using System;
using System.Reactive.Linq;
using Bribeto.Shared.Events;
using Xamarin.Forms;
using ReactiveUI;
using System.Reactive;
using Bribeto.SharedResources;


namespace Bribeto.Shared
{
    public class SubscribedClassesView : FacilityView
    {
		public SubscribedClassesView() : base("Classes", SubscribedClassesViewModel.Instance)
		{
		}

        protected override bool HasSubscribeFeature()
        {
			return true;
        }

		protected override SubscribeViewModel NewSubscribeViewModel()
        {
			return new SubscribeClassesViewModel();
        }

    }

	public class SubscribedGroupsView : FacilityView
	{
		public SubscribedGroupsView() : base(App.Xlate("Groups"), SubscribedGroupsViewModel.Instance)
		{
		}

		protected override bool HasSubscribeFeature()
		{
			return true;
		}

        public override string EmptyStatusText()
        {
			return base.EmptyStatusText();
        }

        protected override SubscribeViewModel NewSubscribeViewModel()
        {
			return new SubscribeGroupsViewModel();
        }
    }

    /// <summary>
    /// Used for viewing lists of Classes and Groups for the current account.
    /// </summary>
    public abstract class FacilityView : BaseView
    {
		/// <summary>
		/// The title as passed in, before App.MakeTitle; it fills {0} of the empty status text.
		/// </summary>
		protected string Label;

		protected abstract bool HasSubscribeFeature();

		protected abstract SubscribeViewModel NewSubscribeViewModel();

		SubscribedViewModel ViewModel
		{
			get
			{
				return BindingContext as SubscribedViewModel;
			}
		}


		/// <summary>
		/// With Label "Classes" and the subscribe feature on, the formatted text reads "Tap the
		/// gear above to subscribe to your Classes. You will only get messages or see calendar
		/// events for Classes that you are subscribed to."
		/// </summary>
		public virtual string EmptyStatusText()
		{
			// Don't add the period at the end, because that allows you to chain the label with mor text.
			return (HasSubscribeFeature() ? "Tap the gear above to subscribe to your " :
				"The app administrator has not subscribed you to your ")
					+ "{0}. You will only get messages or see calendar events for {0} that you are subscribed to.";
		}

		public FacilityView(string title, SubscribedViewModel viewModel)
		{
			Label = title;
			Title = App.MakeTitle(title);
			// Set before the ViewModel property is read for ItemsSource.
			BindingContext = viewModel;


			var dataDescription = new DataTemplate(typeof(ListCellWithDisclosure));
			dataDescription.SetBinding(TextCell.TextProperty, nameof(FacilityModel.Name));
			dataDescription.SetValue(TextCell.TextColorProperty, Color.Black);

			ListView listView = new ListView();
			listView.HasUnevenRows = true;
			listView.RowHeight = (int)CommandListCell.GetRowHeight();
			var appInfo = DependencyService.Get<IXAppInfo>();
			listView.ItemsSource = ViewModel.FacilityModelProxyList;
			listView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

			listView.IsGroupingEnabled = true;
			listView.GroupHeaderTemplate = new DataTemplate(typeof(ListHeaderCell));

			listView.ItemTemplate = dataDescription;

			// Reads and clears the selection before navigating, so a repeated tap on the same row
			// fires again; "Schools" is matched as an exact, case-sensitive string.
			listView.ItemTapped +=
				async delegate (object sender, ItemTappedEventArgs args)
				{
					if (listView.SelectedItem == null)
					{
						return;
					}
					var item = listView.SelectedItem as FacilityModel;
					listView.SelectedItem = null;

					if (item.Category == "Schools")
					{
						await Navigation.PushAsync(new FacilityDetailsViewForSchool(item, ViewModel), App.UseAnimation());
					}
					else
					{
						await Navigation.PushAsync(new FacilityDetailsView(item, ViewModel), App.UseAnimation());
					}
				};
			listView.IsPullToRefreshEnabled = false;

			LayoutWithStatus layout = new LayoutWithStatus();
			layout.AddFullView(listView);
			layout.CompleteSetup();
			// The label is visible only while the proxy list reports IsEmpty; OnAppearing sets its
			// text.
			layout.StatusLabel.SetBinding(Xamarin.Forms.Label.IsVisibleProperty, "FacilityModelProxyList.IsEmpty");
			Content = layout;
			AddToolbarItems();
		}

		protected void AddToolbarItems()
		{
			this.AddCommonToolbarItems();

			if (HasSubscribeFeature())
			{
				var settings_toolbar = new ToolbarItem
				{
					IconImageSource = "settings_toolbar.png",
					Text = "subscribe",
					Priority = 1
				};


				// The subscribe page opens only when CheckSignedIn passes, and each tap creates a
				// fresh subscribe view model.
				settings_toolbar.Clicked += (sender, args) =>
				{
					if (AccountManager.Instance.Account.CheckSignedIn(this))
					{
						Navigation.PushAsync(new SubscribeView(NewSubscribeViewModel()), App.UseAnimation());
					}
				};
				ToolbarItems.Add(settings_toolbar);
			}
		}

		protected override void OnAppearing()
        {
			// On every appearance, a signed-in account gets the empty text formatted with Label,
			// and any other account gets a sign-in prompt, so a later sign-in shows up on return.
			base.OnAppearing();
			(Content as LayoutWithStatus).StatusLabel.Text = 
				(AccountManager.Instance.Account.IsSignedIn ?
					string.Format(EmptyStatusText(), Label) :
					"Please Sign In to use this feature.");

		}
        protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
	}
}
