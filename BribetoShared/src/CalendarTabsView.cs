/*
 * Builds a calendar page with two tabs, Agenda then Month, which share one ActivityViewModel
 * created in the constructor. A toolbar button is bound to the view model's webcal command. The
 * starting tab comes from a stored preference, whose default depends on the platform. When the
 * page is picked from the menu, it passes that on to each child page that implements
 * IPageSelectedFromMenu.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Bribeto.SharedResources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodaTime;
using Xamarin.Essentials;

namespace Bribeto.Shared
{ 
    public class CalendarTabsView : TabbedPage, IViewFor<ActivityViewModel>, IPageSelectedFromMenu
    {
        public ActivityViewModel ViewModel {
            get => (ActivityViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ActivityViewModel)value; }

        public CalendarTabsView()
        {
            Title = App.MakeTitle(AppResources.Calendar);

            // This must be set before BindCommand and the two child views below, since they all
            // use this same instance.
            ViewModel = new ActivityViewModel();

            _btnDashboard = BaseView.AddCommonToolbarItems(this);

            BackgroundColor = Color.Black;
            BarBackgroundColor = Color.White;

            BarTextColor = Color.Black;
            SelectedTabColor = Color.Black;

            WebcalButton = new ToolbarItem()
            {
                IconImageSource = "webcal.png",
                Text = "Calendar App",
                Priority = 0,
            };
            
            AutomationProperties.SetIsInAccessibleTree(WebcalButton, true);
            AutomationProperties.SetName(WebcalButton, "Sync Calendar App");
            AutomationProperties.SetHelpText(WebcalButton, "View events in your calendar app.");
            
            this.ToolbarItems.Add(WebcalButton);

            // Clicking the webcal toolbar button runs the view model's DoWebcal command.
            this.BindCommand(ViewModel, vm => vm.DoWebcal, view => view.WebcalButton, nameof(ToolbarItem.Clicked));


            var calView = new CalendarView(ViewModel)
            {
                Title = "Month"
            };

            var activityView = new ActivityView(ViewModel)
            {
                Title = "Agenda"
            };

            if (Device.RuntimePlatform == "iOS")
            {
                calView.IconImageSource = "calendar.png";
                activityView.IconImageSource = "slideout.png";
            }

            Children.Add(activityView);
            Children.Add(calView);

            // The default is 1 on iOS and 0 elsewhere. Any stored non-zero value, such as 1, opens
            // Month, while 0 keeps Agenda, which is the first child and is selected already.
            var lastTab = Device.RuntimePlatform == "iOS" ? 1 : 0;
            lastTab = Preferences.Get(App.PREFS_LAST_TAB_CALENDAR, lastTab);

            if (lastTab != 0)
            {
                SelectedItem = calView;
            }
        }

        /// <summary>
        /// Child tabs that don't implement the interface are skipped.
        /// </summary>
        public void OnPageSelectedFromMenu()
        {
            foreach (var page in this.Children)
            {
                if (page is IPageSelectedFromMenu pageSelected)
                {
                    pageSelected.OnPageSelectedFromMenu();
                }
            }
        }


        /// <summary>
        /// Backing bindable property for ViewModel, with a null default and one-way binding.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
BindableProperty.Create(nameof(ViewModel), typeof(ActivityViewModel), typeof(ActivityView), null, BindingMode.OneWay);


        protected ToolbarItem WebcalButton;
        protected BindableToolbarItem _btnDashboard;
    }
}
