/*
 * A page that shows one facility's links in a pull-to-refresh list and, when the facility has
 * news, a message list below them. The constructor sets the binding context and the facility
 * before calling BuildUI, which reads both through HasNews and the ViewModel property, then starts
 * the first link load in the background unless deferred. Links reload on the main thread for each
 * SubscribedRefreshedEvent on the message bus until the page loses its parent. While the page is
 * visible, it sets a facility filter on MsgManager.Instance, and it clears the filter when the
 * page disappears.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Bribeto.Shared.Events;
using Xamarin.Forms;
using ReactiveUI;
using System.Reactive;
using Bribeto.SharedResources;

namespace Bribeto.Shared
{
	/// <summary>
	/// This can be used for viewing a live feed of messages or events for a specific Facility.
	/// The messages are intersected with the subscribe status.
	/// </summary>
    public class FacilityDetailsView : BaseView
	{
		/// <summary>
		/// Stays null when the constructor gets a null facility, and HasNews then returns false.
		/// </summary>
		protected FacilityModel Facility;
		
		private SubscribedViewModel ViewModel
		{
			get
			{
				// Evaluates to null whenever BindingContext holds any other type.
				return BindingContext as SubscribedViewModel;
			}
		}

		protected Xamarin.Forms.DataTemplate cell;
		protected bool _loadNewsInvoked;
		/// <summary>
		/// Subscription to SubscribedRefreshedEvent, disposed in OnParentSet once the page is
		/// detached.
		/// </summary>
		IDisposable _subscribedRefreshed;

		protected CommandListView listView;
		protected virtual bool HasNews()
        {
			// True only for an actual facility whose Id differs from Config.DEFAULT_FACILITY_ID;
			// it picks the layout BuildUI builds and whether the message filter is set on
			// appearing.
			return Facility != null && Facility.Id != Config.DEFAULT_FACILITY_ID;
        }

		/// <summary>
		/// Created with the page, so it exists even without news; OnDisappearing hides it
		/// unconditionally.
		/// </summary>
		protected Xamarin.Forms.ListView newslistView = new Xamarin.Forms.ListView();

		public FacilityDetailsView(FacilityModel facility, SubscribedViewModel viewModel)
		{
			IconImageSource = "information.png";
			BindingContext = viewModel;
			if (facility != null)
			{
				Title = facility.Name;
				Facility = facility;
			}
			Content = BuildUI();
			_subscribedRefreshed = MessageBus.Current.Listen<SubscribedRefreshedEvent>().Subscribe(SubscribedRefreshedEventHandler);
		}

		/// <summary>
		/// A page taken off its navigation stack stops reloading its links on each refresh.
		/// </summary>
		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (Parent == null)
				_subscribedRefreshed?.Dispose();
		}

        /// <summary>
        /// With news, the links take the top 40% of the status layout and a titled message list the
        /// bottom 60%; otherwise the links fill it. Passing deferAddLinks as true skips starting
        /// the first link load.
        /// </summary>
        protected virtual View BuildUI(bool deferAddLinks = false)
        {
			if (HasNews())
			{
				var newsCell = new DataTemplate(typeof(MsgListCell));
				newslistView.HasUnevenRows = true;
				newslistView.SeparatorVisibility = SeparatorVisibility.None;
				newslistView.BackgroundColor = Color.FromHex("eeeeee");
				newslistView.VerticalOptions = LayoutOptions.StartAndExpand;
				newslistView.ItemsSource = ViewModel.FacilityNewsManager; ;
				// Opens the tapped message's detail page, then clears the selection so the same
				// row can be tapped again.
				newslistView.ItemTapped += delegate (object sender, ItemTappedEventArgs args)
				{
					if (newslistView.SelectedItem == null)
					{
						return;
					}
					var page = new MsgDetailView(newslistView.SelectedItem as MsgModel);
					Navigation.PushAsync(page, App.UseAnimation());
					newslistView.SelectedItem = null;
				};
				newslistView.ItemTemplate = newsCell;
				// Stays hidden until OnAppearing has set the facility filter.
				newslistView.IsVisible = false;
			}

			cell = new DataTemplate(typeof(CommandListCell));

			listView = new CommandListView();
			// Starts empty; AddLinksAsync later swaps this proxy's TargetList instead of replacing
			// ItemsSource.
			listView.ItemsSource = new ProxyList<FacilityInfoItem>();
			listView.ItemTemplate = cell;
			listView.HasUnevenRows = false;
			listView.RowHeight = (int)CommandListCell.GetRowHeight();
			listView.IsPullToRefreshEnabled = true;
			listView.RefreshCommand = ViewModel.AppRefreshCommand;
			listView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

			LayoutWithStatus layout = new LayoutWithStatus(0.15);

			if (HasNews())
			{
				// Proportional bounds of x 0, y 0, full width and 0.4 height; the message stack
				// further down is anchored at y 1 with 0.6 height, so together they fill the
				// layout.
				listView.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 1, 0.4f));
				listView.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);

				layout.Children.Add(listView);

				StackLayout vstack = new StackLayout()
				{

				};
				vstack.Children.Add(new Label
				{
					Text = $"{AppResources.Messages}:",
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Config.COLOR_THEME,
					TextColor = Color.White,
					Padding = 5,
					Margin = 0
				});
				vstack.Children.Add(newslistView);

				vstack.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 1, 1, 0.6f));
				vstack.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);

				layout.Children.Add(vstack);
			}
			else
            {
				layout.AddFullView(listView);
			}
			layout.CompleteSetup();

			if (!deferAddLinks)
            {
				// Not awaited; Content is assigned only after BuildUI returns, so a load that
				// finishes first skips its status text through the null-conditional on Content.
				TaskUtilities.FireAndForgetSafeAsync(AddLinksAsync());
			}
			return layout;
		}

		void SubscribedRefreshedEventHandler(SubscribedRefreshedEvent obj)
        {
            // The reload runs on the main thread because it updates the list source and the status
            // label.
            Device.BeginInvokeOnMainThread(async () => {
				await AddLinksAsync();
			});
		}

		protected virtual async Task AddLinksAsync()
		{
			try
			{
				// Holds App.DbLock across both the query and the list update, so use of
				// App.DbConnection is serialized with other holders of the lock.
				using (await App.DbLock.LockAsync())
				{
					var links = await Facility.GetLinksAsync(App.DbConnection);

					(listView.ItemsSource as ProxyList<FacilityInfoItem>).TargetList = links;
					(Content as LayoutWithStatus)?.SetStatus(links.Count == 0 ? "No Links Available" : "");
				}
			}
			catch (Exception e)
			{
				// Any failure is logged and its message is shown as the status text instead of
				// propagating.
				System.Console.WriteLine("EXCEPTION in FacilityDetailsView.Init/GetLinksAsync: {0}", e.Message);
				(Content as LayoutWithStatus)?.SetStatus(e.Message);
			}
		}

		protected override void OnAppearing()
		{
			if (HasNews())
			{
				// Filters MsgManager to this facility's Id only while the page is visible.
				MsgManager.Instance.SetFacilityFilter(this.Facility?.Id);
				newslistView.IsVisible = true;
			}
			base.OnAppearing();
		}
		protected override void OnDisappearing()
		{
			// Hidden whether or not the facility has news.
			newslistView.IsVisible = false;
			if (HasNews())
			{
				MsgManager.Instance.SetFacilityFilter(null);
			}
			base.OnDisappearing();
		}
	}
}
