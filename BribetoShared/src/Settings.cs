using System;
using Xamarin.Essentials;

namespace Bribeto.Shared
{
    /// <summary>
    /// App settings kept in the device preferences. The Last-Modified values are stored under the
    /// keys that RestClient.GetStringAsync is given, so the managers and the client share one value.
    /// </summary>
    public static class Settings
    {
        public static string AppUuid
        {
            get => Preferences.Get("app_uuid", "");
            set => Preferences.Set("app_uuid", value);
        }

        public static long? SignedInUserSid
        {
            get => Preferences.Get("signed_in_user_sid", "") is var s && s != "" ? long.Parse(s) : (long?)null;
            set => Preferences.Set("signed_in_user_sid", value?.ToString() ?? "");
        }

        public static string DeviceCalendarId
        {
            get => Preferences.Get("device_calendar_id", "");
            set => Preferences.Set("device_calendar_id", value);
        }

        public static DateTime HallPassExpires
        {
            get => Preferences.Get("hallpass_expires", DateTime.MinValue);
            set => Preferences.Set("hallpass_expires", value);
        }

        /// <summary>
        /// The push token where the older settings plugin kept it: the app's default shared
        /// preferences.
        /// </summary>
        public static string DeprecatedPushToken => Preferences.Get(App.PREFS_PUSHTOKEN, "", AppInfo.PackageName + "_preferences");

        public static string NewsList
        {
            get => Preferences.Get("list_news2", "");
            set => Preferences.Set("list_news2", value);
        }

        public static DateTime NewsListLastModified
        {
            get => Preferences.Get("list_news2_lastmod", DateTime.MinValue);
            set => Preferences.Set("list_news2_lastmod", value);
        }

        public static string ActivityList
        {
            get => Preferences.Get("list_activity", "");
            set => Preferences.Set("list_activity", value);
        }

        public static DateTime ActivityListLastModified
        {
            get => Preferences.Get("list_activity_lastmod", DateTime.MinValue);
            set => Preferences.Set("list_activity_lastmod", value);
        }

        public static bool DeviceIsShared
        {
            get => Preferences.Get("device_is_shared", false);
            set => Preferences.Set("device_is_shared", value);
        }
    }
}
