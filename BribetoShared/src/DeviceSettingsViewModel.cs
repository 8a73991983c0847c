/*
 * Backs a settings toggle for the device calendar. The toggle starts on when a calendar id is
 * stored. Changing it starts background work that either creates or opens the calendar, or opens
 * and deletes it. Each operation uses a fresh DeviceCalendar, so no calendar state carries over
 * between calls.
 */
using System;
using System.Threading.Tasks;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Xamarin.Forms;
using ReactiveUI;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace Bribeto.Shared
{
    public class DeviceSettingsViewModel : ActivityViewModel
    {
        protected bool _DeviceCalendarEnabled;
        public bool DeviceCalendarEnabled {
            get { return _DeviceCalendarEnabled; }
            set {
                Console.WriteLine($"DeviceCalendarEnabled set: {value}");
                if (value != _DeviceCalendarEnabled)
                {
                    // Not awaited, so the property value changes right away, whatever the outcome
                    // of the calendar work.
                    TaskUtilities.FireAndForgetSafeAsync(UpdateCalendarEnabled(value));
                }
                this.RaiseAndSetIfChanged(ref _DeviceCalendarEnabled, value);
            }
        }

        public DeviceSettingsViewModel()
        {
            _DeviceCalendarEnabled = !String.IsNullOrEmpty(Bribeto.Shared.Settings.DeviceCalendarId);
        }

        public async Task<bool> DoesCalendarExist()
        {
            var calendar = new DeviceCalendar();
            return await calendar.OpenIfExists();
        }

        public async Task UpdateCalendarEnabled(bool enable)
        {
            var calendar = new DeviceCalendar();
            if (enable) {
                if (await DeviceCalendar.CheckCalendarPermission(true)) {
                    await calendar.CreateOrOpen();
                }
            }
            else {
                // A new DeviceCalendar holds no calendar, so the stored one is opened first;
                // otherwise Delete would only log.
                await calendar.OpenIfExists();
                await calendar.Delete();
            }
        }
    }
}
