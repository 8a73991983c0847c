/*
 * Keeps one shared list of homework entries, grouped by status, for binding. Loading runs local
 * first, then remote: the local read fills the list from the database, then the server's entries
 * replace every stored entry and the local read runs again. A user-changed message triggers this
 * load when the user is signed in. When signed out, it empties the table and reloads the now-empty
 * list. All database work holds App.DbLock, and the new list is assigned on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using ReactiveUI;
using Bribeto.Shared.Events;

namespace Bribeto.Shared
{
    public class UserEntryManager : UserEntryManagerBase<Grouping<int?, UserEntryModel>>
    {
        /// <summary>
        /// The subscription starts when the singleton is built, so user changes are handled from
        /// then on.
        /// </summary>
        protected UserEntryManager() {
            ReactiveUI.MessageBus.Current.Listen<UserChangedEvent>().Subscribe(UserChangeEventHandler);
        }

        public override IEnumerable GetEnumerable()
        {
            return this;
        }

        protected static UserEntryManager _instance;
        /// <summary>
        /// Created on first access without locking; every later access returns the same instance.
        /// </summary>
        public static UserEntryManager Instance
        {
            get
            {
                _instance = _instance ?? new UserEntryManager();
                return _instance;
            }
        }

        public void UserChangeEventHandler(object sender)
        {
            if (AccountManager.Instance.Account.IsSignedIn)
            {
                Instance.Load();
            }
            else
            {
                // The table is cleared with no replacement items, so the local load that follows
                // yields an empty list.
                TaskUtilities.FireAndForgetSafeAsync(Instance.DeleteAllAndReload());
            }
        }

        /// <summary>
        /// Returns at once. The remote fetch starts only after the local load ends, whether or not
        /// it failed, and neither continuation rethrows.
        /// </summary>
        public void Load()
        {
            // NB: Not async!
            LoadLocalAsync(reload: true).ContinueWith(ltask => {
                var ix = ltask.IsFaulted;
                LoadRemoteAsync().ContinueWith(rtask => { 
                    var ix1 = rtask.IsFaulted;
                });
            });
        }

        public override async Task LoadLocalAsync(bool reload = false)
        {
            if (TargetList.Count() == 0 || reload)
            {
                List<UserEntryModel> userentrys;
                using (await App.DbLock.LockAsync())
                {   // NB: can be *very* long lived, taking seconds
                    // ConfigureAwait(false) lets the rest of the method run off the UI thread,
                    // which is why the assignment below is posted back.
                    userentrys = await App.DbConnection.Table<UserEntryModel>().ToListAsync().ConfigureAwait(continueOnCapturedContext: false);
                }
                // Keeps homework whose status has a value below STATUS_DELETED, sorts by status
                // and then due date, and groups by status. For example, statuses 0, 1, 0, 2 give a
                // group for 0 (two entries, earliest due first), then a group for 1; the entry
                // with status 2 is dropped.
                var list = userentrys
                    .Where(ue => ue.subcls == Bribeto.Shared.UserEntryModel.SUBCLS_HOMEWORK)
                    .Where(ue => { var n = ue.Status; return (n is int i) && (i < Bribeto.Shared.UserEntryModel.STATUS_DELETED); })
                    .OrderBy(ue => ue.Status)
                    .ThenBy(ue => ue.DueDateUtc)
                    .GroupBy(ue => ue.Status)
                    .Select(userentryGroup => new Grouping<int?, UserEntryModel>(userentryGroup.Key, userentryGroup));
                // Posted, so the assignment runs later on the main thread, possibly after this
                // method has returned.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    // TargetList is a BindableProperty, so this modifies the page
                    TargetList = list;
                });
            }
        }

        protected async Task LoadRemoteAsync()
        {
            var settings = new JsonSerializerSettings() { DateTimeZoneHandling = DateTimeZoneHandling.Utc, DateParseHandling = DateParseHandling.DateTime, };
            // Requests subclasses H, N and U; _cb_user carries the signed-in account's Sid, or the
            // default value when there is no account or no Sid.
            var data = await App.restClient.GetStringAsync($"{_url}?subcls=H,N,U&_cb_user={(AccountManager.Instance.Account?.Sid).GetValueOrDefault()}");
            var newItems = JsonConvert.DeserializeObject<List<UserEntryModel>>(data, settings);

            // A null parse leaves the stored entries as they are, while an empty list replaces
            // them all with nothing.
            if (newItems != null)
            {
                await DeleteAllAndReload(newItems).ConfigureAwait(continueOnCapturedContext: false);
            }
            else {
                Console.WriteLine("LoadRemoteAsync null parsed");
            }
        }

        /// <summary>
        /// Clears the table and inserts the new items inside one locked section; with null items it
        /// only clears. The reload runs after the lock is released, because LoadLocalAsync takes
        /// the same lock itself.
        /// </summary>
        public async Task DeleteAllAndReload(List<UserEntryModel> newItems = null)
        {
            using (await App.DbLock.LockAsync())
            {   // NB: can be *very* long lived, taking seconds
                await App.DbConnection.DeleteAllAsync<UserEntryModel>().ConfigureAwait(continueOnCapturedContext: false);
                if (newItems != null)
                {
                    await App.DbConnection.InsertAllAsync(newItems).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            await LoadLocalAsync(reload: true).ConfigureAwait(continueOnCapturedContext: false);
        }

    }
}
