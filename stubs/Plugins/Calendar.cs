// Stand-in for Xamarin.Plugin.Calendar: the month calendar control and its EventCollection, plainly
// working: the month's days as buttons, previous and next month, the selected day's events shown
// through EventTemplate, and the header and footer templates bound to the control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.Plugin.Calendar.Models
{
    /// <summary>
    /// Each day's events, keyed by the date.
    /// </summary>
    public class EventCollection : Dictionary<DateTime, ICollection>
    {
    }
}

namespace Xamarin.Plugin.Calendar.Controls
{
    using Xamarin.Plugin.Calendar.Models;

    public class Calendar : ContentView
    {
        int _month = DateTime.Today.Month;
        int _year = DateTime.Today.Year;
        DateTime _selectedDate = DateTime.Today;
        EventCollection _events;
        string _selectedDateTextFormat = "d MMM yyyy";
        bool _calendarSectionShown = true;

        public Calendar()
        {
            PrevLayoutUnitCommand = new Command(() => ShowMonth(new DateTime(Year, Month, 1).AddMonths(-1)));
            NextLayoutUnitCommand = new Command(() => ShowMonth(new DateTime(Year, Month, 1).AddMonths(1)));
            ShowHideCalendarCommand = new Command(() =>
            {
                _calendarSectionShown = !_calendarSectionShown;
                OnPropertyChanged(nameof(CalendarSectionShown));
                Build();
            });
        }

        /// <summary>
        /// Month, Year, SelectedDate and Events are plain properties here that raise
        /// PropertyChanged and rebuild the view. The plugin declares them as bindable properties,
        /// so XAML bindings that target them work there but not against this stub.
        /// </summary>
        public int Month
        {
            get { return _month; }
            set { if (_month != value) { _month = value; Changed(nameof(Month)); } }
        }

        public int Year
        {
            get { return _year; }
            set { if (_year != value) { _year = value; Changed(nameof(Year)); } }
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                if (_selectedDate != value)
                {
                    _selectedDate = value;
                    Changed(nameof(SelectedDate));
                    OnPropertyChanged(nameof(SelectedDateText));
                }
            }
        }

        public EventCollection Events
        {
            get { return _events; }
            set { if (_events != value) { _events = value; Changed(nameof(Events)); } }
        }

        public DataTemplate EventTemplate { get; set; }
        public DataTemplate HeaderSectionTemplate { get; set; }
        public DataTemplate FooterSectionTemplate { get; set; }
        public bool ShowMonthPicker { get; set; }

        public string SelectedDateTextFormat
        {
            get { return _selectedDateTextFormat; }
            set { _selectedDateTextFormat = value; OnPropertyChanged(nameof(SelectedDateText)); }
        }

        public string SelectedDateText => SelectedDate.ToString(SelectedDateTextFormat, CultureInfo.CurrentCulture);
        public string LayoutUnitText => CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Month);
        public ICommand PrevLayoutUnitCommand { get; }
        public ICommand NextLayoutUnitCommand { get; }
        public ICommand ShowHideCalendarCommand { get; }
        public bool FooterArrowVisible => true;
        public bool CalendarSectionShown => _calendarSectionShown;

        /// <summary>
        /// Of these colors, only SelectedDayTextColor, SelectedDayBackgroundColor and
        /// DaysTitleColor are ever read here. The rest, like ShowMonthPicker, are stored and
        /// ignored, unlike the plugin, which draws with them.
        /// </summary>
        public Color SelectedDayTextColor { get; set; }
        public Color SelectedDayBackgroundColor { get; set; }
        public Color SelectedTodayTextColor { get; set; }
        public Color TodayOutlineColor { get; set; }
        public Color TodayFillColor { get; set; }
        public Color DaysTitleColor { get; set; }
        public Color EventIndicatorColor { get; set; }
        public Color EventIndicatorSelectedColor { get; set; }
        public Color EventIndicatorSelectedTextColor { get; set; }
        public Color MonthLabelColor { get; set; }
        public Color YearLabelColor { get; set; }
        public Color ArrowsColor { get; set; }
        public Color SelectedDateColor { get; set; }

        void ShowMonth(DateTime first)
        {
            _year = first.Year;
            Month = first.Month;
            OnPropertyChanged(nameof(Year));
        }

        void Changed(string name)
        {
            OnPropertyChanged(name);
            if (name == nameof(Month))
            {
                OnPropertyChanged(nameof(LayoutUnitText));
            }
            Build();
        }

        IEnumerable EventsOn(DateTime day)
        {
            return Events != null && Events.TryGetValue(day.Date, out var list) ? list : (IEnumerable)new object[0];
        }

        View FromTemplate(DataTemplate template, object context)
        {
            var view = (View)template.CreateContent();
            view.BindingContext = context;
            return view;
        }

        /// <summary>
        /// Lays out the header, the month's days (a day with events is marked with a dot), the footer
        /// and the selected day's events.
        /// </summary>
        void Build()
        {
            var layout = new StackLayout { Spacing = 0 };
            if (HeaderSectionTemplate != null)
            {
                layout.Children.Add(FromTemplate(HeaderSectionTemplate, this));
            }
            if (_calendarSectionShown)
            {
                var grid = new Grid();
                var first = new DateTime(Year, Month, 1);
                var offset = (int)first.DayOfWeek;
                for (int day = 1; day <= DateTime.DaysInMonth(Year, Month); day++)
                {
                    var date = new DateTime(Year, Month, day);
                    var hasEvents = EventsOn(date).Cast<object>().Any();
                    // No weekday title row is drawn here. DaysTitleColor, which the plugin gives
                    // to those titles, colors the numbers of the unselected days instead.
                    var button = new Button
                    {
                        Text = day + (hasEvents ? "•" : ""),
                        TextColor = date == SelectedDate.Date ? SelectedDayTextColor : DaysTitleColor,
                        BackgroundColor = date == SelectedDate.Date ? SelectedDayBackgroundColor : Color.Transparent,
                        Command = new Command(() => SelectedDate = date)
                    };
                    var cell = offset + day - 1;
                    grid.Children.Add(button, cell % 7, cell / 7);
                }
                layout.Children.Add(grid);
            }
            if (FooterSectionTemplate != null)
            {
                layout.Children.Add(FromTemplate(FooterSectionTemplate, this));
            }
            if (EventTemplate != null)
            {
                foreach (var item in EventsOn(SelectedDate))
                {
                    layout.Children.Add(FromTemplate(EventTemplate, item));
                }
            }
            Content = layout;
        }
    }
}
