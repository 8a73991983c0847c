/*
 * Supplies the note entries (subcls "N") from the local database, optionally limited to one
 * facility, and orders them by due date. The constructor starts a load in the background without
 * waiting, so the list can still be empty right after construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Bribeto.Shared
{
    public class NotesManager : UserEntryManagerBase<UserEntryModel>
    {
        /// <summary>
        /// When null, notes from every facility are included.
        /// </summary>
        long? _facilityId;

        public NotesManager(long? facilityId)
        {
            this._facilityId = facilityId;
            TaskUtilities.FireAndForgetSafeAsync(LoadLocalAsync(reload: true));
        }

        public long? FacilityId {
            get { return _facilityId; }
        }

        public override async Task LoadLocalAsync(bool reload = false)
        {
            // Skips the query when items are already loaded, unless reload is requested.
            if (TargetList.Count() == 0 || reload) {
                List<UserEntryModel> all;
                // Only the table read happens under the shared lock; filtering and ordering run in
                // memory afterwards.
                using (await App.DbLock.LockAsync()) {
                    all = await App.DbConnection.Table<UserEntryModel>().ToListAsync();
                }
                var entries = all.Where(ue => ue.subcls == "N");
                if (_facilityId is long n) {
                    entries = entries.Where(ue => ue.FacilityId == n);
                }
                var query = entries.OrderBy(ue => ue.DueDateUtc);
                TargetList = query;
            }
        }

        public override IEnumerable GetEnumerable()
        {
            return this;
        }
    }
}
