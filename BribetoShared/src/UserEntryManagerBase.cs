/*
 * Shared database operations for the entry managers. Saving replaces any stored entry with the
 * same Sid and then reloads the list. Deleting removes an entry by Sid, and the class list is read
 * sorted by name. Each database call holds App.DbLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public partial class UserEntryManagerBase<T> : ProxyList<T>, IUserEntryManager
    {
        public string Key { get; set; }

        /// <summary>
        /// Base endpoint; UserEntryManager appends its query parameters to it.
        /// </summary>
        protected string _url = "https://school.example/ue.json/";

        /// <summary>
        /// The base returns null; the managers shown override it to return themselves.
        /// </summary>
        public virtual System.Collections.IEnumerable GetEnumerable()
        {
            return null;
        }

        public async Task SaveItem(UserEntryModel entry)
        {
            using (await App.DbLock.LockAsync())
            {   // NB: can be *very* long lived, taking seconds
                // Deleting and then inserting makes a save act as an upsert keyed on Sid.
                var existingUserEntry = await App.DbConnection.Table<UserEntryModel>().Where(i => i.Sid == entry.Sid).FirstOrDefaultAsync();
                if (existingUserEntry != null) {
                    await App.DbConnection.DeleteAsync(existingUserEntry);
                }
                await App.DbConnection.InsertAsync(entry);
            }
            // Reloads after the lock is released so the bound list includes the saved entry.
            await LoadLocalAsync(reload: true);
        }

        /// <summary>
        /// Unlike SaveItem, this does not reload, so a displayed list keeps the entry until the
        /// next load.
        /// </summary>
        public async Task DeleteItem(UserEntryModel entry)
        {
            using (await App.DbLock.LockAsync())
            {   // NB: can be *very* long lived, taking seconds
                var existingUserEntry = await App.DbConnection.Table<UserEntryModel>().Where(i => i.Sid == entry.Sid).FirstOrDefaultAsync();
                if (existingUserEntry != null)
                {
                    await App.DbConnection.DeleteAsync(existingUserEntry);
                }
            }
        }

        public async Task<List<FacilityModel>> GetClasses()
        {  
            using (await App.DbLock.LockAsync())
            {   // NB: can be *very* long lived, taking seconds
                return await App.DbConnection.Table<FacilityModel>().OrderBy(i => i.Name).ToListAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }
}
