/*
 * Android ILocalize implementation, registered with the Xamarin.Forms DependencyService, that
 * turns the JVM default locale into a .NET CultureInfo.
 */
using System;
using System.Globalization;

using Java.Text;
using Java.Util;

using Xamarin.Forms;

using Bribeto.Shared;
using AllaNor.Droid;

[assembly: Dependency (typeof (Localize))]
namespace AllaNor.Droid
{
    /// <summary>
    /// Implementation of ILocalize interface (from portable lib)
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            try
            {
                var androidLocale = Java.Util.Locale.Default;
                var netLanguage = androidLocale.ToString().Replace("_", "-"); // turns pt_BR into pt-BR
                // A locale tag that .NET does not recognize makes this constructor throw, which
                // falls through to the catch.
                return new CultureInfo(netLanguage);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("GetCurrentCultureInfo: {0}", ex.GetBaseException().Message);
                // The fallback is the current .NET culture, so callers get a culture even when
                // conversion fails.
                return System.Globalization.CultureInfo.CurrentCulture;
            }
        }
    }
}
