/*
 * Shows the activity calendar as a grouped, pull-to-refresh list bound to the shared
 * ActivityManager, with a busy spinner centered over it. Pulling the list runs the view model's
 * DoLoadItems command. When the manager raises LoadingComplete, the pull spinner stops and the
 * list scrolls to today. Scroll requests go through a one-shot 500 ms timer, so requests that
 * arrive close together end in a single scroll to the latest date, done on the main thread.
 */
using System.Linq;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Bribeto.Shared.Events;

namespace Bribeto.Shared
{
	public class ActivityView : BaseView, IViewFor<ActivityViewModel>, IPageSelectedFromMenu
	{
		#region IViewFor
		public static readonly BindableProperty ViewModelProperty =
			BindableProperty.Create(nameof(ViewModel), typeof(ActivityViewModel), typeof(ActivityView), null, BindingMode.OneWay);

		public ActivityViewModel ViewModel
		{
			get => (ActivityViewModel)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		object IViewFor.ViewModel
		{
			get => ViewModel;
			set => ViewModel = (ActivityViewModel)value;
		}
		#endregion

		protected ListView listView;
		protected ActivityIndicator BusyIndicator;

		public ActivityView(ActivityViewModel viewModel)
		{
			ViewModel = viewModel;
			Title = SharedResources.AppResources.Calendar;
			// Resetting the last scrolled date makes ScrollToDate scroll again after a reload,
			// even when today was the last date it scrolled to.
			ActivityManager.Instance.LoadingComplete += (sender, e) => {
				listView.EndRefresh();
				_lastScrolledDate = System.DateTime.MinValue;
				ScrollToDateLater(System.DateTime.Now);
			};
			var template = new DataTemplate(typeof(ActivityListCell));

			DependencyService.Get<IXAppInfo>();
			listView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				HasUnevenRows = true,
				ItemsSource = ActivityManager.Instance,
				IsGroupingEnabled = true,
				GroupDisplayBinding = new Binding("Key"),
				GroupHeaderTemplate = new DataTemplate(typeof(ListHeaderCell)),
				ItemTemplate = template,
				BackgroundColor = Color.White,
				IsPullToRefreshEnabled = true,
			};

			// Ties the command to the list's Refreshing event, so a pull starts loading.
			// EndRefresh in the LoadingComplete handler hides the pull spinner.
			this.BindCommand(ViewModel, vm => vm.DoLoadItems, view => view.listView, nameof(listView.Refreshing));
			listView.ItemTapped += OnItemTapped;

			BusyIndicator = new ActivityIndicator() { Color = Config.COLOR_BASE, IsEnabled = true, IsVisible = true };
			this.Bind(ViewModel, vm => vm.IsBusy, v => v.BusyIndicator.IsRunning);

			var stack = new LayoutWithStatus(0.5)
			{
				BackgroundColor = Config.COLOR_BASE
			};

			AbsoluteLayout.SetLayoutBounds(listView, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(listView, AbsoluteLayoutFlags.All);
			stack.Children.Add(listView);

			AbsoluteLayout.SetLayoutFlags(BusyIndicator, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(BusyIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			stack.Children.Add(BusyIndicator);

			Content = stack;
		}

		protected void OnItemTapped(object sender, System.EventArgs args)
		{
			// Clearing the selection removes the highlight and lets the same row be tapped again.
			// Only rows with a non-negative Sid open a details page.
			var activity = (listView.SelectedItem as ActivityModel);
			listView.SelectedItem = null;
			if( activity.Sid >= 0) {
				OpenPage(new ActivityDetailsView(activity));
			} else {
				System.Console.WriteLine("OpenUserActivityView no longer implemented");
			}
		}

		protected System.DateTime _lastScrolledDate = System.DateTime.MinValue,
			_selectedDate = System.DateTime.MinValue;
		/// <summary>
		/// Does nothing when asked for the date it last scrolled to. Otherwise it scrolls, without
		/// animation, so the last item of that date's group sits at the top. Errors are logged, not
		/// thrown.
		/// </summary>
		protected void ScrollToDate(System.DateTime dt)
		{
			try {
				if( _lastScrolledDate != dt ) {
					_lastScrolledDate = dt;
					var dayGroup = ActivityManager.Instance.GetActivityGroup(dt, true);
					if( dayGroup != null ) {
						listView.ScrollTo(dayGroup.LastOrDefault(), ScrollToPosition.Start, false);
					} else {
						System.Console.WriteLine("ScrollToDate: no header found");
					}
				}
			} catch(System.Exception ex) {
				System.Console.WriteLine($"EXCEPTION ActivityView.ScrollToDate {ex}");
			}
		}

		/// <summary>
		/// The callback is static and gets the view as timer state, because a field initializer
		/// cannot refer to an instance method. Timer callbacks run on a pool thread, so the list is
		/// only touched on the main thread.
		/// </summary>
		protected System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(ScrollToDateDelegate);
		private static void ScrollToDateDelegate(object state)
		{
			Device.BeginInvokeOnMainThread(() => {
				var me = (ActivityView)state;
				me.ScrollToDate(me._selectedDate);
			});
		}

		protected System.Threading.Timer _ScrollTimer;
		/// <summary>
		/// A due time of 500 ms and a period of -1 make the timer fire once. A call within that
		/// delay restarts it, so only the date last stored in _selectedDate is scrolled to.
		/// </summary>
		protected void ScrollToDateLater(System.DateTime dt)
		{
			_selectedDate = dt;
			if( _ScrollTimer == null ) {
				_ScrollTimer = new System.Threading.Timer(timerDelegate, this, 500, -1);
			} else {
				_ScrollTimer.Change(500, -1);
			}
		}

		#region IPageSelectedFromMenu
		public void OnPageSelectedFromMenu()
		{
			ScrollToDateLater(System.DateTime.Now);
		}
		#endregion

		/// <summary>
		/// Stores 0 under the calendar's last-tab preference key each time the page appears.
		/// </summary>
		protected override void OnAppearing()
		{
			Preferences.Set(App.PREFS_LAST_TAB_CALENDAR, 0);
		}
	}
}
