/*
 * Contract shared by the entry managers: save an entry, list the classes, and expose the items as
 * a non-generic enumerable.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections;

namespace Bribeto.Shared
{
    public interface IUserEntryManager
    {
        Task SaveItem(UserEntryModel entry);
        Task<List<FacilityModel>> GetClasses();
        IEnumerable GetEnumerable();
    }
}
