/*
 * Base view model for editing an entry. It loads the user's subscribed classes into parallel name
 * and id lists, and falls back to a built-in class list with a notice when there are none. Saving
 * goes through the assigned IUserEntryManager. SaveToServer posts the entry as form fields and
 * returns the Sid from the response, or throws with the server's alert text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Web;
using Xamarin.Forms;
using ReactiveUI;
using Newtonsoft.Json;

namespace Bribeto.Shared
{
    public class UserEntryViewModel : BaseViewModel
    {
        public IUserEntryManager userEntryManager { get; set; }
        /// <summary>
        /// Parallel to classIdsList: position i in both lists describes the same class, because
        /// CopyClassList appends to both together.
        /// </summary>
        public List<string> classList { get; set; }
        public List<long> classIdsList { get; set; }

        protected UserEntryViewModel() {
            classList = new List<string>();
            classIdsList = new List<long>();
        }

        /// <summary>
        /// Null when the manager does not implement PropertyIsEmpty.
        /// </summary>
        public PropertyIsEmpty ManagerWithIsEmpty
        {
            get { return userEntryManager as PropertyIsEmpty; }
        }

        public async Task SaveItemAsync(object entry)
        {
            // An object that is not a UserEntryModel is passed on as null.
            await userEntryManager.SaveItem(entry as UserEntryModel);
        }

        /// <summary>
        /// Fallback classes used when the database yields none; ToObject maps each element onto a
        /// DefaultClass.
        /// </summary>
        protected static Newtonsoft.Json.Linq.JArray DefaultClasses = Newtonsoft.Json.Linq.JArray.Parse(@"[
            {""id"": 561842, ""name"": ""Other""},
            {""id"": 561840, ""name"": ""Computer Science""},
            {""id"": 561835, ""name"": ""English""},
            {""id"": 561841, ""name"": ""Fine Arts""},
            {""id"": 561836, ""name"": ""French""},
            {""id"": 561834, ""name"": ""Math""},
            {""id"": 561839, ""name"": ""Science""},
            {""id"": 561838, ""name"": ""Social Studies""},
            {""id"": 561837, ""name"": ""Spanish""}
        ]");

        /// <summary>
        /// Supplies the category and subscription values that the JSON lacks, so every default
        /// class passes the "Classes" filter in CopyClassList.
        /// </summary>
        protected class DefaultClass : FacilityModel
        {
            public DefaultClass()
            {
                Category = "Classes";
                Subscribed = 1;
            }
        }

        public IEnumerable<FacilityModel> GetDefaultClasses()
        {
            return DefaultClasses.ToObject<IList<DefaultClass>>();
        }

        protected void CopyClassList(IEnumerable<FacilityModel> src)
        {
            // Both lists are cleared and filled in step, which keeps their positions aligned.
            classList.Clear();
            classIdsList.Clear();
            foreach (var entry in src)
            {
                // Entries with this Id are skipped, and so are entries whose Category is not
                // "Classes".
                const int EUREKA_MATH_FORM_FALLBACK = 97824;
                if (entry.Id != EUREKA_MATH_FORM_FALLBACK)
                {
                    if (entry.Category == "Classes")
                    {
                        classIdsList.Add(entry.Id);
                        classList.Add(entry.Name);
                    }
                }
            }
        }

        public async Task LoadClassList()
        {
            try
            {
                CopyClassList(await userEntryManager.GetClasses());
                // No usable class came from the database, including the case where every class was
                // filtered out, so the defaults are loaded instead.
                if (classIdsList.Count == 0) {
                    CopyClassList(GetDefaultClasses());
                    // A failed notice is ignored, so it cannot undo the fallback list that is
                    // already in place.
                    try
                    {
                        var toaster = new Toaster();
                        toaster.Notify(App.Xlate("Assignment"), "You have not subscribed to any classes yet.", TimeSpan.FromSeconds(2));
                    }
                    catch (Exception ex) {}
                }
            }
            catch (Exception ex)
            {
                // Only logged; the lists keep whatever the last CopyClassList left, which may be
                // empty after a clear.
                Console.WriteLine($"LoadClassList: {ex.GetBaseException().Message}");
            }
        }

        /// <summary>
        /// Writes a literal Z without checking Kind, so the value passed in must already be a UTC
        /// clock reading.
        /// </summary>
        protected string ConvertToServerDateTimeString(DateTime dt) {
            // Example: 2019-11-18T22:01:34.000Z
            return dt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }

        public async Task<long?> SaveToServer(UserEntryModel entry)
        {
            long? sid = null;
            string alert = null;
            try {
                var endpoint = "https://school.example/ue.json/";
                var body = new List<KeyValuePair<string, string>>();
                // A null Sid is sent as an empty field.
                body.Add(new KeyValuePair<string, string>("sid", entry.Sid.ToString()));
                body.Add(new KeyValuePair<string, string>("created", ConvertToServerDateTimeString(entry.CreatedUtc)));
                body.Add(new KeyValuePair<string, string>("start", ConvertToServerDateTimeString(entry.DueDateUtc)));
                body.Add(new KeyValuePair<string, string>("name", entry.Name));
                body.Add(new KeyValuePair<string, string>("facility_id", entry.FacilityId is long e ? e.ToString() : null));
                body.Add(new KeyValuePair<string, string>("comment", entry.Comment));
                body.Add(new KeyValuePair<string, string>("subcls", entry.subcls));
                body.Add(new KeyValuePair<string, string>("status", entry.Status is int n ? n.ToString() : null));
                // The HTTP status is not checked; the body is parsed either way, and a missing Sid
                // leads to the exception below.
                var resp = await App.restClient.PostAsync(endpoint, new FormUrlEncodedContent(body));
                string strResp = await resp.Content.ReadAsStringAsync();
                // Null JSON values are skipped, so the response object's defaults stay in place.
                var userEntryResponse = JsonConvert.DeserializeObject<UserEntryResponse>(strResp, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                sid = userEntryResponse.Sid;
                alert = userEntryResponse.Alert;
            }
            catch (Exception ex) {
                alert = ex.Message;
                sid = null;
            }
            // Every failure ends here as a single exception: a thrown error carries its message, a
            // response without a Sid carries the server's alert, and "Error" is used when neither
            // is present.
            if (sid == null) {
                throw new Exception(alert ?? "Error");
            }
            return sid;
        }
    }
}
