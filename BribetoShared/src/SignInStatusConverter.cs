/*
 * Binding converter that returns a string value unchanged, or the localized sign-in text when the
 * value is null or empty. It converts one way only, and ConvertBack throws.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bribeto.Shared;
using System.Globalization;
using Bribeto.SharedResources;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Net.Http;

namespace Bribeto.Shared
{
    public class SignInStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return AppResources.SignIn;
            }
            else if (!(string.IsNullOrEmpty((string)value)))
            {
                return value;
            }
            else
            {
                return AppResources.SignIn;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
