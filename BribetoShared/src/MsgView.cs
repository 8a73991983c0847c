/*
 * Builds the messages page. A pull-to-refresh list shows the shared message manager's items, and a
 * selector picks one of four cell templates for each item. A status label and a busy spinner are
 * bound to the shared view model. The Add toolbar button checks the account: signed-out and
 * non-staff users get a toast, while staff choose between an upload page and a web page. Refresh
 * runs through the view model's command and ends when the manager raises its loading-complete
 * event.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq.Expressions;
using Bribeto.SharedResources;

namespace Bribeto.Shared {
	public class MsgView : BaseView, IViewFor<MsgViewModel> {
		protected ListView listView;
		protected ActivityIndicator BusyIndicator;
		protected LayoutWithStatus NewsLayout;
		protected ToolbarItem AddButton;

		protected DataTemplate msgIconTemplate;
		protected DataTemplate msgTintedIconTemplate;
		protected DataTemplate msgImageTemplate;
		protected DataTemplate msgWideImageTemplate;

		/// <summary>
		/// Bindable property that backs the IViewFor view model, so ReactiveUI bindings can read
		/// it.
		/// </summary>
		public static readonly BindableProperty ViewModelProperty = BindableProperty.Create ("ViewModel", typeof(MsgViewModel), typeof(MsgView), null, BindingMode.OneWay);
		public MsgViewModel ViewModel {
			get { return (MsgViewModel)GetValue (ViewModelProperty); }
			set { SetValue (ViewModelProperty, value); }
		}
		object IViewFor.ViewModel {
			get { return ViewModel; }
			set { ViewModel = (MsgViewModel)value; }
		}

		/// <summary>
		/// This must run before the constructor builds the template selector, or the selector would
		/// be given null templates.
		/// </summary>
		void SetupDataTemplates () {
			msgTintedIconTemplate = new DataTemplate (() => new TintedIconMsgListCell ());
			msgIconTemplate = new DataTemplate (() => new MsgListCell ());
			msgImageTemplate = new DataTemplate (() => new ImageMsgListCell ());
			msgWideImageTemplate = new DataTemplate (() => new WideImageMsgListCell ());
		}

		public MsgView () {
			Title = App.MakeTitle(AppResources.Messages);
			SetupDataTemplates ();

			// The view model is set before the list is built because the refresh command and the
			// bindings below read it.
			ViewModel = MsgViewModel.Instance;
			AddCommonToolbarItems ();

			AddButton = new ToolbarItem () { IconImageSource = "add.png", Text = "Add", Priority = 0 };
			AutomationProperties.SetIsInAccessibleTree (AddButton, true);
			AutomationProperties.SetName (AddButton, "Add");
			AutomationProperties.SetHelpText (AddButton, "Submit photos.");

			ToolbarItems.Add (AddButton);
			AddButton.Clicked += async(sender, e) => {
				// Comparing with true makes a missing manager or account count as signed out and
				// non-staff.
				bool isSigned = AccountManager.Instance?.Account?.IsSignedIn == true;
				bool isStaff = AccountManager.Instance?.Account?.IsStaff == true;

				if (isSigned == false) {
					Toaster toaster = new Toaster ();
					toaster.Notify ("Staff Only", "Please Sign In to use this feature.", TimeSpan.FromSeconds(3), onTap: null, isDismissable: true);
				} else if (isStaff) {
					var actions = new[] {
						"Quick Share to Group or Everyone",
						"Message to App User"
					};
					var action = actions[0];
					if (isStaff) {
						// Any result other than the two action labels, such as the cancel label,
						// opens nothing.
						action = await App.RootPage.DisplayActionSheet("Add Message", AppResources.Cancel, null, actions);
					} 
					if (action == actions [0]) {
						OpenPage (new MsgUploadView ());
					} else if (action == actions [1]) {
					    OpenPage(new WebViewPage("https://portal.example/api/user/app-msg-to-user/", null));
					}
				} else {
					Toaster toaster = new Toaster ();
					toaster.Notify ("Quick Share", "A staff account is required.", TimeSpan.FromSeconds(3), onTap: null, isDismissable: true);
				}
			};

			// The handler reads the field when it runs, so it reaches the list assigned below.
			MsgManager.Instance.LoadingComplete += (object sender, NewsLoadedEventArgs e) => {
				listView.EndRefresh ();
			};

			// RecycleElement reuses cells while scrolling, and uneven rows let each template keep
			// its own height.
			listView = new ListView (ListViewCachingStrategy.RecycleElement) {
				HasUnevenRows = true,
				ItemsSource = MsgManager.Instance,

				// pull to refresh
				IsPullToRefreshEnabled = true,
				RefreshCommand = ViewModel.DoLoadItems,
			};
			listView.SetBinding (ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

			listView.ItemTapped += (object sender, ItemTappedEventArgs args) => {
				if (listView.SelectedItem == null) {
					return;
				}
				// The selection is cleared after the page opens so the row does not stay
				// highlighted.
				OpenPage (new MsgDetailView (listView.SelectedItem as MsgModel));
				((ListView)sender).SelectedItem = null;
			};

			this.listView.ItemTemplate = new MsgDataTemplateSelector () {
				MsgIconTemplate = msgIconTemplate,
				MsgTintedIconTemplate = msgTintedIconTemplate,
				MsgImageTemplate = msgImageTemplate,
				MsgWideImageTemplate = msgWideImageTemplate
			};

			this.listView.SeparatorVisibility = SeparatorVisibility.None;
			this.listView.BackgroundColor = Color.FromHex ("eeeeee");
			this.listView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;

			NewsLayout = new LayoutWithStatus (.5);
			NewsLayout.AddFullView (listView);
			NewsLayout.CompleteSetup ();

			this.Bind (ViewModel, vm => vm.Status, v => v.NewsLayout.StatusLabel.Text);

			BusyIndicator = new ActivityIndicator { Color = Config.COLOR_THEME, IsEnabled = true, IsVisible = true };
			NewsLayout.AddCentered (BusyIndicator, .5, .5);
			this.Bind (ViewModel, vm => vm.IsBusy, v => v.BusyIndicator.IsRunning);

			// WhenAnyValue also emits the current value, so a launch message set before the page
			// exists is still handled. Null is ignored, and scrolling is skipped while the manager
			// is empty. Any ScrollTo exception is logged and swallowed so the observer keeps
			// receiving values.
			ViewModel
				.WhenAnyValue (vm => vm.LaunchMsg)
				.ObserveOn (RxApp.MainThreadScheduler)
				.ForEachAsync (item => {
					if (item != null) {
						try {
							if (MsgManager.Instance.Count > 0) {
								listView.ScrollTo (item, ScrollToPosition.MakeVisible, animated: false);
							}
						} catch (Exception ex) {
							Console.WriteLine ($"EXCEPTION LaunchMsg ScrollTo {ex}");
						}
					}
				});

			Content = NewsLayout;
		}
	}
}
