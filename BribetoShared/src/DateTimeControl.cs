/*
 * Horizontal control that edits one DateTime with a date picker and a time picker. Reading Value
 * combines the pickers' current contents. Setting Value goes through the bindable property, whose
 * change callback writes the time of day and the date back into the pickers. The constructor
 * starts the date picker at DateTime.MinValue.
 */
using System;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class DateTimeControl : StackLayout
    {
        protected DatePicker _date;
        protected TimePicker _time;
        public DateTime Value
        {
            get
            {
                // The date part at midnight plus the picker's TimeSpan; for example, a chosen day
                // with a time of 14:30 gives that day at 14:30.
                return _date.Date.Date + _time.Time;
            }
            set { SetValue(ValueProperty, value); }
        }
        public DatePicker DatePicker { get { return _date; } }
        public TimePicker TimePicker { get { return _time; } }
        /// <summary>
        /// The callback runs only when the stored value changes, so assigning the value already
        /// held does not update the pickers.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create ("Value", typeof(DateTime), typeof(DateTimeControl), default(DateTime), BindingMode.TwoWay, null, null, (bindable, oldValue, newValue) =>
            {
                var ctrl = (DateTimeControl)bindable;
                DateTime newDate = (DateTime) newValue;

                ctrl._time.Time = newDate.TimeOfDay;
                ctrl._date.Date = newDate;
            });
        public DateTimeControl()
        {
            Orientation = StackOrientation.Horizontal;

            _date = new DatePicker
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 160
            };
            // Standard .NET format strings: "d" is the short date pattern and "t" below is the
            // short time pattern.
            _date.Format = "d";

            _time = new TimePicker()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 160
            };
            _time.Format = "t";

            Children.Add(_date);
            Children.Add(_time);
            _date.PropertyChanged += DateOnPropertyChanged;
            _time.PropertyChanged += TimeOnPropertyChanged;
            _date.Date = DateTime.MinValue;
        }

        private void TimeOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
        }

        private void DateOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
        }
    }
}
