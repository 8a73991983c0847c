/*
 * Binding converter that inverts a boolean in both directions, so two-way bindings flip values
 * each way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Bribeto.Shared 
{ 
    public class NegateBooleanConverter : IValueConverter
    {
        /// <summary>
        /// A null or non-boolean value throws on the unboxing cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }
}
