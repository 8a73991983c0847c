/*
 * Turns a group key into a section title for the entry list: the incomplete status becomes the
 * reminders heading and any other value becomes past assignments.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public partial class UserEntryHeaderNameConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The cast needs a boxed int; UserEntryManager groups only entries whose status has a
            // value, so its keys meet this.
            var n = (int)value;
            if (n == Bribeto.Shared.UserEntryModel.STATUS_INCOMPLETE) {
                return "Reminders";
            }
            else {
                return "Past Assignments";
            }
        }
    }
}
