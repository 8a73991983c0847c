/*
 * Manages one device calendar for the app and keeps its identifier in Settings.DeviceCalendarId so
 * later sessions can reopen it. OpenIfExists reopens the stored calendar when calendar permission
 * is already granted, and clears the stored id when the lookup finds nothing. CreateOrOpen falls
 * back to Create, which adds a new calendar and stores its id. Delete acts only on the calendar
 * held in the Calendar field, so the caller must open it first. The static helpers check or
 * request calendar permission and pass a date to a platform service that opens the calendar app.
 */
using System;
using System.Threading.Tasks;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Bribeto.Shared
{
    public class DeviceCalendar
    {
        /// <summary>
        /// Null until Open finds the stored calendar or Create builds one; Delete sets it back to
        /// null only when the platform reports success.
        /// </summary>
        protected Plugin.Calendars.Abstractions.Calendar Calendar;

        public async Task<bool> OpenIfExists()
        {
            if (Calendar == null) {
                var calendarId = Bribeto.Shared.Settings.DeviceCalendarId;
                if (!String.IsNullOrEmpty(calendarId)) {
                    // Passing false only reads the current status, so reopening never shows a
                    // prompt or an alert.
                    if (await CheckCalendarPermission(false)) {
                        await Open(calendarId);
                        // A stored id that no longer resolves is cleared, so later calls stop
                        // trying it and CreateOrOpen makes a new calendar instead.
                        if (Calendar == null) {
                            Bribeto.Shared.Settings.DeviceCalendarId = string.Empty;
                        }
                    }
                }
            }
            return Calendar != null;
        }

        public async Task CreateOrOpen()
        {
            var exists = await OpenIfExists();
            if (!exists) {
                await Create();
            }
        }

        protected async Task<string> Create()
        {
            // An existing instance is reused, so calling this again updates that calendar rather
            // than adding a second one.
            Calendar = Calendar ?? new Plugin.Calendars.Abstractions.Calendar();
            Calendar.Name = "School Events";
            Calendar.Color = Config.COLOR_BASE_HEX.Substring(1); // remove '#'
            await CrossCalendars.Current.AddOrUpdateCalendarAsync(Calendar);
            // The platform fills ExternalID during the add, so it is read after the await and
            // saved for OpenIfExists to find next time.
            Bribeto.Shared.Settings.DeviceCalendarId = Calendar.ExternalID;
            return Calendar.ExternalID;
        }

        protected async Task Open(string calendarId)
        {
            Calendar = await CrossCalendars.Current.GetCalendarByIdAsync(calendarId);
        }

        public async Task Delete()
        {
            // With nothing opened there is nothing to delete and the call only logs, which is why
            // callers open the stored calendar before deleting.
            if (Calendar == null) {
                Console.WriteLine("DeleteCalendarAsync null");
            }
            else {
                bool success = await CrossCalendars.Current.DeleteCalendarAsync(Calendar);
                if (success) {
                    Calendar = null;
                }
                else {
                    Console.WriteLine("DeleteCalendarAsync failed");
                }
            }
        }

        public static void OpenApp(DateTime date)
        {
            // Looks up the platform implementation registered with DependencyService; when none is
            // registered, nothing happens.
            var service = DependencyService.Get<IXAppInfo>(DependencyFetchTarget.GlobalInstance);
            if (service != null) {
                service.OpenCalendar(date);
            }
        }

        /// <summary>
        /// With request false it only reports whether permission is granted. With request true it
        /// asks the user when permission is not yet granted, first showing a rationale alert if the
        /// platform recommends one. It then shows a refusal alert for any final status other than
        /// Granted or Unknown.
        /// </summary>
        public static async Task<bool> CheckCalendarPermission(bool request)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Calendar);
            if (!request)
            {
                return (status == PermissionStatus.Granted);
            }
            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar))
                {
                    await App.RootPage.DisplayAlert("Calendar", "To view events in your calendar app, you'll need to give permission.", "OK");
                }
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Calendar);
                //Best practice to always check that the key exists
                if (results.ContainsKey(Permission.Calendar))
                {
                    status = results[Permission.Calendar];
                }
            }
            if (status == PermissionStatus.Granted) {
                return true;
            }
            else if (status != PermissionStatus.Unknown) // unknown is when the alert prompt is dismissed
            {
                await App.RootPage.DisplayAlert("Calendar", "You have not given permission to access your calendar.", "OK");
            }
            return false;
        }
    }
}
