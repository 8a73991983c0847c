/*
 * Binding converter that returns true for a non-empty string, so an element is shown only when it
 * has a title.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class VisibleIfTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and "" give false; a value that is not a string makes the cast throw.
            return !string.IsNullOrEmpty((string)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion runs one way only; nothing is written back to the source.
            return null;
        }
    }
}
