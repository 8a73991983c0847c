/*
 * Keeps one shared copy of the signed-in account in step with the server. AppRegisterOrLogin posts
 * device, push-token and subscribed-facility data to the appreg endpoint, copies the reply into
 * the in-memory account and replaces the stored AccountModel row, then may refresh subscribed
 * facilities. A semaphore lets only one registration run at a time, and a second caller returns at
 * once without waiting. Server alerts appear as a dialog or a toast on the main thread, and the
 * finally path sends user-changed and brand events. Logout and SaveAccount call other endpoints
 * and report results through callbacks, toasts or AlertEvent messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Bribeto.Shared.Events;
using ReactiveUI;
using Bribeto.SharedResources;
using Plugin.Connectivity;

namespace Bribeto.Shared {
    // Singleton of logged in user's account information.
    public class AccountManager
    {
        /// <summary>
        /// Created eagerly, and the constructor is private, so Instance is the only way to reach
        /// the account state.
        /// </summary>
        protected static readonly AccountManager _instance = new AccountManager();
        /// <summary>
        /// Stays true until the first AppRegisterOrLogin_impl finishes, because its finally sets it
        /// false on success and on failure alike; ResetInitialLaunch turns it back on. While it is
        /// true, a registration loads the saved account, creates the manager singletons and always
        /// sends UserChangedEvent.
        /// </summary>
        protected static bool isInitialLaunch = true;

        /// <summary>
        /// A zero-tick sentinel. _lastRegistered is set only after a success status, so until one
        /// registration succeeds every attempt is treated as the first and forces a
        /// UserChangedEvent.
        /// </summary>
        public static readonly DateTime NOT_REGISTERED = new DateTime(0);

        /// <summary>
        /// Static and set only inside the alert handler, so at most one button dialog is shown per
        /// process; after that, alerts with a button fall back to a toast.
        /// </summary>
        protected static bool updateAlertShown = false;
        /// <summary>
        /// This object is never reassigned here; CopyAll and Reset change it in place, so
        /// references obtained through Account stay current.
        /// </summary>
        protected AppRegisterResponseModel _account = new AppRegisterResponseModel();
        protected DateTime _lastRegistered = NOT_REGISTERED;
        /// <summary>
        /// True while the server's button dialog is open; the registration finally block skips
        /// App.OnAppRegComplete while it is set.
        /// </summary>
        protected bool _isAppRegDialogShowing = false;

        //
        // Properties
        //
        public DateTime LastRegistered { get { return _lastRegistered; } }
        public bool IsAppRegDialogShowing { get { return _isAppRegDialogShowing; } }
        /// <summary>
        /// Used only with Wait(0), as a try-lock that never blocks, not as a queue.
        /// </summary>
        private static SemaphoreSlim _appRegLock = new SemaphoreSlim(1);

        public delegate void OnLogout(bool success);
        public delegate Task OnSaveAccountSuccess();

        //
        // Constructor
        //
        private AccountManager()
        {
        }

        /// <summary>
        /// Makes the next registration behave like a first launch again: it reloads the stored
        /// account, recreates the singletons and sends UserChangedEvent.
        /// </summary>
        public static void ResetInitialLaunch() {
            isInitialLaunch = true;
        }

        //
        // Properties
        //
        public static AccountManager Instance { get { return _instance; } }
        public AppRegisterResponseModel Account { get { return _account; } }

        /// <summary>
        /// Creates the id lazily: when the stored setting is an empty string, a new id is generated
        /// and saved, so later calls return the same value.
        /// </summary>
        public static string GetAppUuid() {
            string appUuid = Settings.AppUuid;
            if (appUuid == String.Empty) {
                appUuid = Plugin.DeviceInfo.CrossDeviceInfo.Current.GenerateAppId(false);
                Settings.AppUuid = appUuid;
            }
            return appUuid;
        }

        /// <summary>
        /// A server path that starts with "/" becomes absolute: for "/a/b" the result is
        /// Config.URL_BASE + "a/b". The other URLs in this class also append directly to URL_BASE.
        /// Null, empty or already absolute values are returned unchanged.
        /// </summary>
        public string LogoutUrl
        {
            get
            {
                string url = Account?.LogoutUrl;
                if (!string.IsNullOrEmpty(url) && url.StartsWith("/"))
                {
                    url = Config.URL_BASE + url.Substring(1);
                }
                return url;
            }
        }

        // wrapper method for cleaner usage in App()
        public async Task AppRegisterWithPromptToRetry(Page parent = null, bool isResume = false)
        {
            // Falls back to the current main page so that a prompt can still be shown when no page
            // is passed.
            parent = parent ?? Application.Current?.MainPage;
            try
            {
                // Failures from the registration come back as AppRegException, so they are handled
                // in the catch below.
                await AppRegisterOrLogin(wantExceptions: true, isResume: isResume);
            }
            catch (Exception ex)
            {
                string err = ex.GetBaseException().Message;
                Console.WriteLine(err);
                // Offers a retry only when the device reports a connection and a page is
                // available; offline failures are only logged.
                if ((CrossConnectivity.Current?.IsConnected ?? false) && parent != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The dialog waits on App's DialogSemaphore so it never overlaps other
                        // dialogs that use the same semaphore.
                        var msg = string.Format("Unable to check for updates. Try again?\n\n({0})", App.TranslateException(err));
                        await App.Instance?.DialogSemaphore?.WaitAsync();
                        bool retry = await parent.DisplayAlert("Campus App", msg, "Yes", "No");
                        App.Instance?.DialogSemaphore?.Release();
                        if (retry)
                        {
                            // A retry always sends isResume false, so the repeated request uses
                            // the "start" query; each new failure can prompt again.
                            await AppRegisterWithPromptToRetry(parent, false);
                        }
                    }
                    );
                }
                else
                {
                    Console.WriteLine("NetworkStatus.NotReachable");
                }
            }
        }

        public async Task AppRegisterOrLogin(string username = null, string password = null,
                bool wantExceptions = false, string oauth2_iss = null, string oauth2_token = null,
                bool isResume = false) {
            // Wait(0) takes the lock only if it is free. Otherwise the call logs and returns a
            // completed task without registering, and the caller cannot tell that it was skipped.
            // Release sits in finally, so a throwing registration still frees the lock.
            if (_appRegLock.Wait(0)) {
                try {
                    await AppRegisterOrLogin_impl(username, password, wantExceptions, oauth2_iss, oauth2_token, isResume);
                } finally {
                    _appRegLock.Release();
                }
            } else {
                // An AppReg is already in progress
                Console.WriteLine("WARN: appreg is already in progress");
            }
        }

        /// <summary>
        /// Under DbLock, copies the first stored AccountModel row into _account. FirstAsync throws
        /// when the table is empty; that is logged and _account is left as it was.
        /// </summary>
        public async Task LoadAccount() {
            using (await App.DbLock.LockAsync()) {
                try {
                    _account.CopyAll(await App.DbConnection.Table<AccountModel>().FirstAsync());
                } catch (Exception ex) {
                    Console.WriteLine("InitialLaunch Table<AccountModel>: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds the form, posts it, then applies the reply to memory, the database and the
        /// facilities. Every failure is rethrown as AppRegException, and the finally block still
        /// sends events and clears isInitialLaunch.
        /// </summary>
        async Task AppRegisterOrLogin_impl(string username = null, string password = null,
                bool wantExceptions = false, string oauth2_iss = null, string oauth2_token = null,
                bool isResume = false) {
            // Before we modify the account, save this so we can later compare if user has changed.
            // This also prevents multiple login events from being processed.
            long? oldSid = Account.Sid;

            // Also update UI whenever we re-register.
            bool forceSendUserChangedEvent = _lastRegistered == NOT_REGISTERED;

            // Prevents user state from being lost on app restart.
            // Load previous AccountModel into _account on initial launch.
            if (isInitialLaunch && !_account.IsSignedIn) {
                // Reloads only when nothing is signed in yet, so a session already in memory is
                // not overwritten by the stored copy.
                await LoadAccount();
            }

            // Clear headline field before registering with server.
            _account.Headline = "";
            // Both fields are cleared before the request, so a failed registration leaves no stale
            // headline on the account.
            _account.HeadlineUrl = "";

            AppRegisterResponseModel responseObj = null;

            try {
                // The query is "login" when a username or OAuth issuer is given, and otherwise
                // "resume" or "start". For example, no credentials with isResume true gives
                // "{URL_BASE}user/appreg?resume".
                string url = string.Format("{0}user/appreg?{1}",
                    Config.URL_BASE,
                        (username == null &&
                            oauth2_iss == null ? (isResume? "resume" : "start") : "login"));


                SubscribedManager subscribedManager = SubscribedManager.Instance;
                // It's bad news if subscribedManager isn't loaded, but...
                await subscribedManager.LoadAsync();
                // Sends the subscribed facility ids as one JSON array string, e.g. ids 12 and 40
                // become "[12,40]" in the "facilities" field.
                string json = JsonConvert.SerializeObject(subscribedManager.Facilities.Select(f => f.Id).ToList());


                var deviceInfo = DependencyService.Get<IXAppInfo>();
                var values = new List<KeyValuePair<string, string>>{
                    new KeyValuePair<string, string>("uuid", GetAppUuid()),
                    new KeyValuePair<string, string>("os", Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString()),
                    new KeyValuePair<string, string>("dp", Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString()),
                    new KeyValuePair<string, string>("dn", Plugin.DeviceInfo.CrossDeviceInfo.Current.Model),
                    new KeyValuePair<string, string>("dpv", Plugin.DeviceInfo.CrossDeviceInfo.Current.Version),
                    new KeyValuePair<string, string>("v", deviceInfo.GetVersionName()),
                    new KeyValuePair<string, string>("vb", deviceInfo.GetVersionCode().ToString()),
                    new KeyValuePair<string, string>("token", Preferences.Get(App.PREFS_PUSHTOKEN, "")),
                    new KeyValuePair<string, string>("api", "1"),
                    new KeyValuePair<string, string>("facilities", json)
                };

                string tokenr = Preferences.Get(App.PREFS_TOKEN_REASON, "");
                // On an emulator the stored token reason is replaced; an empty reason is left out
                // of the form entirely.
                if (DeviceInfo.DeviceType == DeviceType.Virtual) {
                    tokenr = "device:simulator";
                }
                if (tokenr != "") {
                    values.Add(new KeyValuePair<string, string>("tokenr", tokenr));
                }

                // The password is sent only together with a username.
                if (username != null) {
                    values.Add(new KeyValuePair<string, string>("login", username));
                    values.Add(new KeyValuePair<string, string>("pwd", password));
                    // Logging in for a new user or session, so we expect sid to change
                }

                if (oauth2_iss != null) {
                    values.Add(new KeyValuePair<string, string>("o2is", oauth2_iss));
                    values.Add(new KeyValuePair<string, string>("o2tk", oauth2_token));
                }

                var content = new FormUrlEncodedContent(values);

                var response = await App.restClient.PostAsync(url, content);
                // The registration time is recorded as soon as the status is a success, before the
                // body is parsed, so a later parse failure still counts as registered.
                if (response.IsSuccessStatusCode) {
                    try {
                        _lastRegistered = DateTime.UtcNow;
                        // Every Set-Cookie header value is handed to PersistentCookies; errors
                        // while reading headers are ignored and do not stop registration.
                        foreach (var header in response.Headers) {
                            foreach (var item in header.Value) {
                                //Check if the header is regarding the cookies
                                if (String.Compare(header.Key.ToString(), "Set-Cookie", StringComparison.OrdinalIgnoreCase) == 0)
                                { 
                                    PersistentCookies.Instance.SaveFromHeader(item);
                                } 
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        //There are not cookies in the header
                    }
                    var respStr = await response.Content.ReadAsStringAsync();
                    try {
                        // NullValueHandling.Ignore leaves the defaults of the new object in place
                        // for JSON nulls.
                        responseObj = JsonConvert.DeserializeObject<AppRegisterResponseModel>(
                            respStr,
                            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }
                        );

                        // Add an alert, e.g. "Sign In was not successful (google.com)", if the server sent neither an alert nor a sid
                        if (oauth2_iss != null) {
                            // For an OAuth sign-in, a reply without a sid and without an alert
                            // gets a generated alert naming the issuer, so the user still sees a
                            // failure.
                            if (!responseObj.Sid.HasValue &&
                                    string.IsNullOrEmpty(responseObj.Alert)) {
                                responseObj.Alert =
                                    string.Format("Sign In was not successful ({0})", oauth2_iss);
                            }
                        }

                        // Display server messages via a pop-up Toast message.
                        if (!string.IsNullOrEmpty(responseObj.Alert))
                        {
                            // Posted to the main thread and not awaited, so registration carries
                            // on and may finish while the alert is still open.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // A dialog is used only when the server sent a button label and no
                                // such dialog has been shown yet; otherwise the text appears as a
                                // 4-second toast.
                                if (!updateAlertShown && !string.IsNullOrEmpty(responseObj.ButtonLabel))
                                {
                                    updateAlertShown = true;
                                    try
                                    {
                                        _isAppRegDialogShowing = true;
                                        await App.Instance.DialogSemaphore.WaitAsync();
                                        // The cancel label is "No" when the button says "Yes", and
                                        // "Cancel" otherwise.
                                        bool result = await App.RootPage.DisplayAlert("Campus App", responseObj.Alert, responseObj.ButtonLabel, (responseObj.ButtonLabel == "Yes" ? "No" : "Cancel"));
                                        if (result)
                                        {
                                            var url = responseObj.ButtonUrl;
                                            try
                                            {
                                                // An "internal:" URL is a Shell route:
                                                // "internal:foo" navigates to "foo". Other URLs get
                                                // the web view's special-case rewriting and open in
                                                // a WebViewPage unless CheckAndHandleNonBrowserUrl
                                                // already handled them.
                                                if (url.StartsWith("internal:", StringComparison.Ordinal))
                                                {
                                                    await Shell.Current.GoToAsync(url.Substring("internal:".Length));
                                                }
                                                else
                                                {
                                                    WebViewWithStatus.UrlSpecialCases(ref url);
                                                    if (!WebViewWithStatus.CheckAndHandleNonBrowserUrl(url))
                                                    {
                                                        BaseView.OpenPage(App.Navigation, new WebViewPage(url));
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Opening errors are reported in a second alert,
                                                // still inside the DialogSemaphore section.
                                                await App.RootPage.DisplayAlert(responseObj.ButtonLabel, string.Format("Sorry, we weren't able to open the appropriate app.\n\n({0})", ex.Message), AppResources.OK);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // Runs in finally, so the semaphore and the flag are
                                        // restored even when showing the dialog or navigating
                                        // throws.
                                        App.Instance.DialogSemaphore.Release();
                                        _isAppRegDialogShowing = false;
                                    }
                                }
                                else
                                {
                                    var toaster = new Toaster();
                                    toaster.Notify("Campus App", responseObj.Alert, TimeSpan.FromSeconds(4));
                                }
                            });
                        }

                        // Save the new Account
                        await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() => {
                            // The copy runs on the main thread and is awaited, so the database
                            // save below reads the updated account.
                            _account.CopyAll(responseObj);
                        });

                        // Deletes all stored rows before inserting, so the table holds at most one
                        // account row, taken from _account after the copy.
                        using (await App.DbLock.LockAsync()) {
                            // Delete previous AccountModel.
                            await App.DbConnection.DeleteAllAsync<AccountModel>();

                            // Save AppRegisterResponseModel.
                            var acc = new AccountModel();
                            acc.CopyOwnProperties(_account);
                            await App.DbConnection.InsertAsync(acc);
                        }



                        // Facility subscriptions are updated only when the reply includes FInfo.
                        if (responseObj.FInfo != null)
                        {
                            await UpdateSubscribedFacilities(responseObj.FInfo, responseObj.FList_Rm);
                        }
                    } catch (Exception ex) {
                        string msg = ex.GetBaseException().Message;
                        Console.WriteLine("EXCEPTION parsing AppRegisterResponseModel: {0}", msg);
                        // Parse and save failures become AppRegException here, and the outer catch
                        // wraps them once more.
                        throw new AppRegException(msg);
                    }
                } else {
                    Console.WriteLine("AppRegisterOrLogin failure: {0}", response.RequestMessage);
                    // A non-success status is also thrown and wrapped by the catch below, so
                    // callers see one exception type.
                    throw new AppRegException(response.ReasonPhrase);
                }
            } catch (Exception ex) {
                string msg = ex.GetBaseException().Message;
                Console.WriteLine("EXCEPTION in AppRegisterOrLogin: {0}", msg);
                throw new AppRegException(msg);
            } finally {
                try {
                    // These singletons are touched so that they get created at launch;
                    // ActivityManager is created only when the app was not started with a launch
                    // message id.
                    if (isInitialLaunch) {
                        {
                            var dummy = MsgManager.Instance; // create the singleton on the UI thread
                            if (App.Instance.LaunchMsgId == null) {
                                _ = ActivityManager.Instance;
                            }
                        }
                        SubscribedClassesViewModel scVm = SubscribedClassesViewModel.Instance;
                        SubscribedGroupsViewModel sgVm = SubscribedGroupsViewModel.Instance;
                        HallPassViewModel.CheckIfUnexpired(null);
                    }

                    // The event fires on the first registration, on initial launch, or when the
                    // sid changed. For example, an old sid of 5 and a null sid after logout counts
                    // as a change.
                    if (forceSendUserChangedEvent ||
                        oldSid != Account.Sid ||           // User has changed, e.g., user logout
                        isInitialLaunch) {
                        MessageBus.Current.SendMessage(new UserChangedEvent());
                    }

                    // Notify the App whenever we're registered.
                    MessageBus.Current.SendMessage(new BrandChangeEvent());
                    if (!_isAppRegDialogShowing)
                    {
                        // Skipped while the server dialog is flagged open; that flag is set inside
                        // the posted main-thread handler, so it may not be set yet at this point.
                        App.Instance.OnAppRegComplete(Account.Sid);
                    }
                } catch (Exception ex) {
                    Console.WriteLine("EXCEPTION in AppRegisterOrLogin finally: {0}", ex.Message);
                }

                // Not the initial launch anymore.
                isInitialLaunch = false;
            }
        }

        /// <summary>
        /// Deletes the FacilityModel rows whose Id appears in flistRm, while holding DbLock.
        /// </summary>
        protected async Task UnsubscribeFacilities(List<long> flistRm) {
            using (await App.DbLock.LockAsync()) {
                // Unwrap makes the outer await wait for the inner async lambda, so the deletions
                // finish inside the lock; a query or delete failure is swallowed.
                await App.DbConnection.Table<FacilityModel>().Where(i => flistRm.Contains(i.Id)).ToListAsync().ContinueWith(async (task) => {
                    try {
                        if (!task.IsFaulted) {
                            foreach (var facility in task.Result) {
                                await App.DbConnection.DeleteAsync(facility).ConfigureAwait(false);
                            }
                        }
                    } catch (Exception) {
                    }
                }).Unwrap().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removals always force a refresh; without them, a refresh happens only if CheckForUpdates
        /// finds newer or missing records. A refresh needs finfos: with flistRm [7] and null
        /// finfos, row 7 is deleted but nothing is fetched.
        /// </summary>
        public async Task UpdateSubscribedFacilities(List<FInfo> finfos, List<long> flistRm) {
            bool updateNeeded = false;

            if (flistRm != null && flistRm.Count > 0) {
                updateNeeded = true;
                await UnsubscribeFacilities(flistRm).ConfigureAwait(false);
            }

            if (finfos != null) {
                if (!updateNeeded) {
                    updateNeeded = await CheckForUpdates(finfos).ConfigureAwait(false);
                }

                if (updateNeeded) {
                    // Refresh fromserver the current group list
                    var flist = await SubscribedManager.GetFromServer(finfos).ConfigureAwait(false);

                    // Add the Replace all groups + meals calls to the UI queue.
                    // AppRegisterWithServer() runs in a background thread (especially on resume).
                    Device.BeginInvokeOnMainThread(async () => {
                        // Now replaceAll in groups + meals within the Managed Object (lists get cleanup)
                        await SubscribedManager.Instance.ReplaceAll(flist);
                    });
                }
            }
        }

        /*
     * This method returns true if any of the server records has a Timestamp that is greater
     * than that of our local database.
     * This method assumes that the server has data that can be directly compared to our database.
     */
        private async Task<bool> CheckForUpdates(List<FInfo> finfos) {
            // Returns false for an empty list; it stops at the first record that is missing
            // locally or has a newer server Timestamp.
            bool UpdateNeeded = false;

            using (await App.DbLock.LockAsync()) {
                foreach (var serverRecord in finfos) {
                    var localRecord = await App.DbConnection.Table<FacilityModel>().Where(i => i.Id == serverRecord.Id).FirstOrDefaultAsync().ConfigureAwait(false);
                    if (localRecord == null || serverRecord.Timestamp > localRecord.Timestamp) {
                        UpdateNeeded = true;
                        break;
                    }
                }
            }
            return UpdateNeeded;
        }

        public static async Task UserLogoutAsync()
        {
            // Does nothing when no one is signed in, so no logout request or toast happens.
            if (!AccountManager.Instance.Account.IsSignedIn)
            {
                return;
            }
            // The callback shows a 3-second toast for either outcome and starts a pop to the root
            // page without awaiting it.
            await LogoutAsync(delegate (bool success) {
                Toaster toaster = new Toaster();
                toaster.Notify(AppResources.SignOut, (success ? "You have signed out." : "Sign out unsuccessful."), TimeSpan.FromSeconds(3));
                Shell.Current.Navigation.PopToRootAsync();
            });
        }

        //Logs Out User and clears SubscribedManager and subscribed schools
        public static async Task LogoutAsync(OnLogout onLogout = null)
        {
            try
            {

                // Local state is cleared only when the server accepts the logout; a failed status
                // leaves the account as it is.
                string url = string.Format("{0}user/logout", Config.URL_BASE);
                var response = await App.restClient.PostAsync(url, new StringContent(""));
                if (response.IsSuccessStatusCode)
                {
                    AccountManager.Instance?.Account?.Reset();
                    // The preference holds a comma-separated list of preference keys, and each
                    // listed key is removed at logout.
                    foreach (string path in Preferences.Get("pathsToClearOnLogout", "").Split(",", StringSplitOptions.None))
                    {
                        Preferences.Remove(path);
                    }
                    Settings.HallPassExpires = DateTime.MinValue;
                    MessageBus.Current.SendMessage(new UserChangedEvent());
                    await (SubscribedManager.Instance?.DeleteAllReloadAsync());
                }
                // The callback gets the status result even when it failed; an exception skips the
                // callback and sends an AlertEvent instead.
                onLogout?.Invoke(response.IsSuccessStatusCode);
            }
            catch (Exception ex)
            {
                AlertEvent evt = new AlertEvent();
                evt.Title = Config.SIGNOUT_LBL;
                evt.Alert = "Unsuccessful. (" + ex.Message + ")";
                MessageBus.Current.SendMessage(evt);
            }
        }

        // =====================================================
        // SaveAccount
        //
        // This saves the users account information (email,
        // def_locations, etc.)
        // =====================================================
        public void SaveAccount(OnSaveAccountSuccess onSaveAccountSuccess = null)
        {
            // Sends the editable profile fields as form data; hw_sound becomes "1" only when
            // HomeworkSound is true, and "" otherwise.
            var values = new List<KeyValuePair<string, string>>{
                new KeyValuePair<string, string>("email", _account.Email),
                new KeyValuePair<string, string>("first_name", _account.FirstName),
                new KeyValuePair<string, string>("last_name", _account.LastName),
                new KeyValuePair<string, string>("notify_email", _account.NotifyEmail),
                new KeyValuePair<string, string>("notify_phone", _account.NotifyPhone),
                new KeyValuePair<string, string>("phone", _account.Phone),
                new KeyValuePair<string, string>("hw_sound", (_account.HomeworkSound == true ? "1" : "")),
                new KeyValuePair<string, string>("locale", _account.Locale),
                new KeyValuePair<string, string>("custom1", _account.Custom1)
            };

            var content = new FormUrlEncodedContent(values);

            string url = string.Format("{0}api/u/?v=4",
                Config.URL_BASE);
            // Sends a PATCH and returns at once; everything after it runs later in continuations,
            // so callers cannot await the save.
            App.restClient.SendAsyncWithHeaders(new HttpMethod("PATCH"), url, content).ContinueWith((task) =>
            {
                // A failed request only sends an AlertEvent; no toast is shown in this case.
                if (task.IsFaulted)
                {
                    var ex = task.Exception.GetBaseException();
                    AlertEvent evt = new AlertEvent();
                    evt.Title = Config.SETTINGS_LBL;
                    evt.Alert = "Please try again later. (" + ex.Message + ")";
                    MessageBus.Current.SendMessage(evt);
                }
                else
                {
                    var response = task.Result;
                    string msgAccSave = "Unable to Save:\n";
                    // Builds the toast text from the reply body: "Saved" on success, otherwise one
                    // "- " line per JSON field. For example, {"sid":["This field is required."]}
                    // gives "Unable to Save:\n- This field is required.\n".
                    response.Content.ReadAsStringAsync().ContinueWith((contenttask) =>
                    {
                        if (contenttask.IsFaulted)
                        {
                            msgAccSave += string.Format("{0}", App.TranslateException(contenttask.Exception.Message));
                        }
                        else
                        {
                            try
                            {
                                if (response.IsSuccessStatusCode)
                                {
                                    msgAccSave = "Saved";
                                    if (onSaveAccountSuccess != null)
                                    {
                                        // The returned Task is not awaited, so the toast can
                                        // appear before the callback's work finishes.
                                        onSaveAccountSuccess();
                                    }
                                }
                                else
                                {
                                    //{"sid":["This field is required."],"snum":["This field is required."],"first_name":["This field is required."],"last_name":["This field is required."]}
                                    var myObj = Newtonsoft.Json.Linq.JObject.Parse(contenttask.Result);
                                    foreach (var pair in myObj)
                                    {
                                        // Array values are joined with commas, and other values
                                        // are cast to string.
                                        var str = pair.Value is Newtonsoft.Json.Linq.JArray ? String.Join(",", pair.Value) : (string)pair.Value;
                                        msgAccSave += "- " + str + "\n";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                                // When the body is not a JSON object, the raw body is added to the
                                // message instead.
                                msgAccSave += contenttask.Result;
                            }
                        }
                        // The toast is posted to the main thread and stays for 5 seconds, whether
                        // the save succeeded, failed or could not be read.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            var toaster = new Toaster();
                            toaster.Notify(Config.SETTINGS_LBL, msgAccSave, TimeSpan.FromSeconds(5));
                        });

                    });
                }
            });
        }
    }
}
