/*
 * Colors a calendar mode indicator: a value equal to CalendarModeEnum.View gives
 * Config.COLOR_ACTIVE, and any other value, null included, gives black.
 */
using System;
using System.Globalization;
using ReactiveUI;
using Xamarin.Forms;
using Bribeto.Shared;

namespace Bribeto.Shared
{
	class CalModeColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (int?)value == (int)CalendarModeEnum.View ? Config.COLOR_ACTIVE : Color.Black;
		}

		/// <summary>
		/// Works one way only; converting back throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
