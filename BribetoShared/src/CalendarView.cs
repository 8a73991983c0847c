/*
 * Calendar page for an ActivityViewModel. The first OnAppearing builds a calendar that fills a
 * LayoutWithStatus container, with a busy indicator centered on top; later appearances only write
 * the preference. The model's Events feed the calendar, and its IsBusy drives the indicator. Each
 * time IsBusy becomes false, RefreshToday moves the selection and the shown month back to today.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using ReactiveUI;
using Xamarin.Plugin.Calendar.Controls;
using Newtonsoft.Json;
using System.Reactive.Disposables;
using System.IO;
using System.Reactive.Linq;
using Bribeto.SharedResources;
using Xamarin.Plugin.Calendar.Models;
using System.Globalization;
using System.Reactive.Subjects;
using System.Net.Http;
using Xamarin.Essentials;

namespace Bribeto.Shared
{
    public class CalendarView : BaseView, IViewFor<ActivityViewModel>, IPageSelectedFromMenu
    {
        protected Xamarin.Plugin.Calendar.Controls.Calendar _calendar;
        protected ActivityIndicator BusyIndicator;

		public static readonly BindableProperty ViewModelProperty =
			BindableProperty.Create("ViewModel", typeof(ActivityViewModel), typeof(CalendarView), default(ActivityViewModel),
										BindingMode.OneWay);

		public ActivityViewModel ViewModel
		{
			get { return (ActivityViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		object IViewFor.ViewModel
		{
			get { return ViewModel; }
			set { ViewModel = (ActivityViewModel)value; }
		}

        public void OnPageSelectedFromMenu()
        {
            
        }

		protected void RefreshToday()
		{
            if (_calendar != null)
            {
				// Assigning a date one day earlier first makes the next assignment a different
				// value from the one just set, so the control sees a change to today.
				_calendar.SelectedDate = DateTime.Now - new TimeSpan(24, 0, 0);
				_calendar.SelectedDate = DateTime.Now;

				// Month and Year are set as well, so the displayed month returns to the current
				// one along with the selection.
				_calendar.Month = DateTime.Now.Month;
				_calendar.Year = DateTime.Now.Year;
			}
		}

		public CalendarView(ActivityViewModel viewModel)
		{
            ViewModel = viewModel;
			Title = AppResources.Calendar;
        }

        protected override void OnAppearing()
		{
            // This runs on every appearance, before the build guard, so the value 1 is stored
            // under this key each time the page shows.
            Preferences.Set(App.PREFS_LAST_TAB_CALENDAR, 1);

			// The UI is built only once; a page that has appeared before keeps its existing
			// calendar, indicator and bindings.
			if (_calendar != null)
            {
                return;
            }

            BusyIndicator = new ActivityIndicator { Color = Config.COLOR_BASE, IsEnabled = true, IsVisible = true };
            // ReactiveUI Bind is two-way between the model's IsBusy and the indicator's IsRunning.
            this.Bind(ViewModel, vm => vm.IsBusy, v => v.BusyIndicator.IsRunning);

            // WhenAnyValue also emits the current value when subscribed. Because _calendar is
            // still null at this point, that first RefreshToday does nothing, so the method calls
            // it again once the calendar exists.
            ViewModel
                .WhenAnyValue(vm => vm.IsBusy)
                .Subscribe(isBusy => {
                    if (!isBusy)
                    {
                        RefreshToday();
                    }
                });

					var MainContainer = new LayoutWithStatus(0.5) {BackgroundColor = Config.COLOR_BASE};
					_calendar = new Xamarin.Plugin.Calendar.Controls.Calendar {
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						BackgroundColor = Color.White,
						SelectedDayTextColor = Config.COLOR_TEXT_TITLEBAR,
						SelectedDayBackgroundColor = Config.COLOR_BASE,
						SelectedTodayTextColor = Config.COLOR_TEXT_TITLEBAR,
						TodayOutlineColor = Config.COLOR_BASE,
						TodayFillColor = Color.White,
						DaysTitleColor = Config.COLOR_ACTIVE,
						EventIndicatorColor = Config.COLOR_ACTIVE,
						EventIndicatorSelectedColor = Config.COLOR_ACTIVE,
						EventIndicatorSelectedTextColor = Config.COLOR_TEXT_TITLEBAR,
						MonthLabelColor = Config.COLOR_ACTIVE,
						YearLabelColor = Config.COLOR_ACTIVE,
						ShowMonthPicker= true,
						ArrowsColor= Config.COLOR_THEME,
						SelectedDateColor=Config.COLOR_THEME,
						SelectedDateTextFormat= "MMMM d, yyyy | dddd"
					};
					_calendar.FooterSectionTemplate = new DataTemplate(() => { return new CalendarFooter(); });
					_calendar.HeaderSectionTemplate = new DataTemplate(() => { return new CalendarHeader(); });
					_calendar.EventTemplate = new DataTemplate(() => { return new CalendarEventTemplate(); }); 

					this.Bind(ViewModel, vm => vm.Events, v => v._calendar.Events);

						// Proportional bounds of 0, 0, 1, 1 with every flag proportional make the
						// calendar fill the whole container.
						AbsoluteLayout.SetLayoutBounds(_calendar, new Rectangle(0, 0, 1, 1));
						AbsoluteLayout.SetLayoutFlags(_calendar, AbsoluteLayoutFlags.All);

						MainContainer.Children.Add(_calendar);

						// Only the position is proportional, so the indicator sits at the center
						// at its own size. Because it is added after the calendar, it is drawn
						// above it.
						AbsoluteLayout.SetLayoutFlags(BusyIndicator, AbsoluteLayoutFlags.PositionProportional);
						AbsoluteLayout.SetLayoutBounds(BusyIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						MainContainer.Children.Add(BusyIndicator);

					base.Content = MainContainer;
					// This is the first refresh that takes effect, now that _calendar has been
					// created.
					RefreshToday();
				}
		}
}
