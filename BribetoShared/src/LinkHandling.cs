using System;
using System.Linq;

namespace Bribeto.Shared
{
    public static class AppVersionData
    {
        public const string YEAR = Config.COPYRIGHT_YEAR;
    }

    /// <summary>
    /// Shows that a link could not be opened.
    /// </summary>
    public class LinkNotSupportedErrorHandler : TaskUtilities.IErrorHandler
    {
        public void HandleError(Exception ex)
        {
            ShowError(ex);
        }

        public static void ShowError(Exception ex)
        {
            Console.WriteLine("Link: {0}", ex.GetBaseException().Message);
            new Toaster().Notify("Link", "This link cannot be opened on this device.");
        }
    }

    /// <summary>
    /// The http addresses that open in the browser app rather than in the app's web views
    /// (Config.BROWSER_APP_URL_PREFIXES, comma separated).
    /// </summary>
    public class UrlTargetConfig
    {
        public static UrlTargetConfig Instance { get; } = new UrlTargetConfig();

        readonly string[] _prefixes = Config.BROWSER_APP_URL_PREFIXES.Split(',', StringSplitOptions.RemoveEmptyEntries);

        public bool IsMatch(string url)
        {
            return _prefixes.Any(p => url.StartsWith(p.Trim(), StringComparison.InvariantCultureIgnoreCase));
        }
    }

    public enum CalendarModeEnum
    {
        View
    }
}
