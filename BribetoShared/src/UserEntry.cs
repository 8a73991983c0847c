/*
 * Defines the view models behind the notes, assignments and event pages; each sets a title and
 * icon and picks the entry manager whose entries the list page shows. The assignment and event
 * models share the single UserEntryManager.Instance, while notes get their own NotesManager for
 * one facility.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Splat;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class NotesViewModel : UserEntryViewModel
    {
		/// <summary>
		/// The facility id is stored only in the NotesManager, which is why GetClassName casts the
		/// manager back to read it.
		/// </summary>
		public NotesViewModel(long? facilityId) {
			Title = App.Xlate("Notes");
			Icon = "homework.png";
			userEntryManager = new NotesManager(facilityId);
		}

		public async Task<string> GetClassName() {
			long? facilityId = ((NotesManager)userEntryManager).FacilityId;
			FacilityModel facilityModel;
			// Reads are made while holding App.DbLock so they do not overlap other database use;
			// FirstAsync throws when no facility row has this id.
			using (await App.DbLock.LockAsync()) {
				facilityModel = await App.DbConnection.Table<FacilityModel>().
								  Where(i => i.Id == facilityId).FirstAsync();
			}

			return facilityModel.Name;
		}
    }

	public class HomeworkViewModel : UserEntryViewModel
	{
		public HomeworkViewModel() {
			Title = App.Xlate("Assignments");
			Icon = "homework.png";
			userEntryManager = UserEntryManager.Instance;
		}
	}

    public class UserActivityViewModel : UserEntryViewModel
    {
		public UserActivityViewModel() {
			Title = App.Xlate("Event");
			Icon = "calendar.png";
			userEntryManager = UserEntryManager.Instance;
		}
	}
}
