/*
 * A page for changing subscriptions: it lists the view model's grouped facilities with a switch
 * cell per item, a search bar two-way bound to SearchText, and pull-to-refresh through DoRefresh.
 * The refresh spinner is ended whenever IsBusy turns false, and the status label shows the view
 * model's Status. A SubscribeFailEvent on the message bus pops the page until the page is
 * detached, and each time the page disappears it calls OnFinished on the view model.
 */
using System;
using Xamarin.Forms;

using ReactiveUI;
using System.Reactive.Linq;
using Bribeto.Shared;
using Bribeto.Shared.Events;
using System.Reactive.Disposables;

namespace Bribeto.Shared
{
	/// <summary>
	/// A view for allowing a use to subscribe or unsubscribe to Groups/Classes.
	/// </summary>
	public class SubscribeView : BaseView
	{
		protected SearchBar SearchBar;
		/// <summary>
		/// Subscription to SubscribeFailEvent, disposed in OnParentSet once the page is detached.
		/// </summary>
		IDisposable _subscribeFail;



		SubscribeViewModel ViewModel
		{
			get
			{
				return BindingContext as SubscribeViewModel;
			}
		}
		
		/// <summary>
		/// Pops the page on the main thread; an exception thrown while starting PopAsync is logged
		/// instead of rethrown.
		/// </summary>
		protected void SubscribeFailEventHandler(object sender)
		{
			System.Console.WriteLine("FacilityModalView.SubscribeFailEventHandler");
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					Navigation.PopAsync(App.UseAnimation());
				}
				catch (Exception e)
				{
					Console.WriteLine(e.GetBaseException().Message);
				}
			});
		}

		
		
		


		public SubscribeView(SubscribeViewModel ViewModel)
		{
			// Set first so the IsBusy, Status and SearchText bindings resolve against this view
			// model.
			BindingContext = ViewModel;

			Title = "Subscribe";
			_subscribeFail = MessageBus.Current.Listen<SubscribeFailEvent>().Subscribe(SubscribeFailEventHandler);

			var vstack = new StackLayout();

			ListView listView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				HasUnevenRows = true
			};

			listView.ItemsSource = ViewModel.FacilityModelProxyList;
			listView.IsGroupingEnabled = true;
			listView.GroupHeaderTemplate = new DataTemplate(typeof(ListHeaderCell));

			listView.ItemTemplate = new DataTemplate(typeof(CustomSwitchCell));

			listView.IsPullToRefreshEnabled = true;
			listView.RefreshCommand = ViewModel.DoRefresh;

			// WhenAnyValue also emits the current IsBusy value, so an already idle view model ends
			// refreshing at once; only false values pass, and EndRefresh runs on the main
			// scheduler.
			ViewModel.
				WhenAnyValue(vm => vm.IsBusy).
				Where(isBusy => isBusy == false).
				ObserveOn(RxApp.MainThreadScheduler).Subscribe(isBusy =>
				listView.EndRefresh());


			// Selecting a row only shows a one-second toast with its name, then clears the
			// selection so the row can be picked again.
			listView.ItemSelected += (sender, e) =>
			{
				ListView lv = (ListView)sender;
				var item = (FacilityModel)(e.SelectedItem);
				if (item != null)
				{
					Toaster toaster = new Toaster();
					toaster.Notify("Class/Group", item.Name, TimeSpan.FromSeconds(1.0));
				}
				lv.SelectedItem = null;
			};

			ActivityIndicator activityIndicator = new ActivityIndicator
			{
				Color = Config.COLOR_THEME,
				IsEnabled = true,
			};
			// The indicator is visible and spinning only while IsBusy is true.
			activityIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
			activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

			LayoutWithStatus layout = new LayoutWithStatus();
			
			layout.AddFullView(listView);
			layout.AddCentered(activityIndicator, 0.5, 0.5);
			layout.CompleteSetup();
			// The status text comes one way from the view model's Status property.
			layout.StatusLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Status", BindingMode.OneWay);


			SearchBar = new SearchBar () {
				Placeholder = ViewModel.SearchPromptText()
			};
			SearchBar.SetBinding(Xamarin.Forms.SearchBar.TextProperty, "SearchText", BindingMode.TwoWay);

			vstack.Children.Add(SearchBar);
			vstack.Children.Add(layout);
			Content = vstack;

		}
		/// <summary>
		/// A page taken off its navigation stack no longer closes itself on a failed subscribe.
		/// </summary>
		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (Parent == null)
				_subscribeFail?.Dispose();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Runs after the base handler each time the page disappears, not only when it is
			// popped.
			ViewModel.OnFinished();
		}
	}
}
