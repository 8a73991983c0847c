// Stand-ins for Plugin.Share, Plugin.DeviceInfo, Plugin.Connectivity, Plugin.CurrentActivity,
// Plugin.Permissions and Plugin.Calendars: the members the app calls, answering as a phone would.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Share.Abstractions
{
    public enum ShareUIActivityType
    {
        Mail
    }

    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class ShareOptions
    {
        public ShareUIActivityType[] ExcludedUIActivityTypes { get; set; }
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public class CrossShare
    {
        public static CrossShare Current { get; } = new CrossShare();

        /// <summary>
        /// Prints what the device's share sheet would be handed.
        /// </summary>
        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            // Prints instead of opening the platform share sheet, ignores options and always
            // reports true.
            Console.WriteLine($"[device] share sheet: title \"{message.Title}\", text \"{message.Text}\", url {message.Url}");
            return Task.FromResult(true);
        }
    }
}

namespace Plugin.DeviceInfo
{
    public enum Platform
    {
        Android
    }

    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        /// <summary>
        /// These are fixed answers here: the platform is always Android and the model is always
        /// Host, and Version is the host's OS version, where the plugin reports the device's own.
        /// </summary>
        public Platform Platform => Platform.Android;
        public string Model => "Host";
        public string Version => Environment.OSVersion.Version.ToString();

        public string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null)
        {
            return (prefix ?? "") + Guid.NewGuid().ToString("N") + (suffix ?? "");
        }
    }
}

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        /// <summary>
        /// Always true here, where the plugin reports the device's actual network state.
        /// </summary>
        public bool IsConnected => true;
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        /// <summary>
        /// The foreground activity; the host has none.
        /// </summary>
        public object Activity => null;
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Calendar
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        readonly HashSet<Permission> _granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            // There is no OS to ask here, so a permission not yet requested through this stub
            // reads Unknown, and ShouldShowRequestPermissionRationaleAsync always answers false,
            // where the plugin asks the OS.
            return Task.FromResult(_granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Unknown);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        /// <summary>
        /// The user allows each permission asked for.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                _granted.Add(permission);
                results[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }
    }
}

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }
        public string Color { get; set; }
        public string ExternalID { get; set; }
    }
}

namespace Plugin.Calendars
{
    using Plugin.Calendars.Abstractions;

    /// <summary>
    /// The device's calendars, held in memory.
    /// </summary>
    public class CrossCalendars
    {
        public static CrossCalendars Current { get; } = new CrossCalendars();

        readonly Dictionary<string, Calendar> _calendars = new Dictionary<string, Calendar>();

        public Task<Calendar> GetCalendarByIdAsync(string externalId)
        {
            _calendars.TryGetValue(externalId, out var calendar);
            return Task.FromResult(calendar);
        }

        public Task AddOrUpdateCalendarAsync(Calendar calendar)
        {
            calendar.ExternalID = calendar.ExternalID ?? Guid.NewGuid().ToString();
            _calendars[calendar.ExternalID] = calendar;
            return Task.CompletedTask;
        }

        public Task<bool> DeleteCalendarAsync(Calendar calendar)
        {
            return Task.FromResult(calendar.ExternalID != null && _calendars.Remove(calendar.ExternalID));
        }
    }
}
