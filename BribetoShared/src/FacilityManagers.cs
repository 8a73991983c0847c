/*
 * Handles facility subscriptions through two managers that fill a FacilityModelProxyList.
 * SubscribedManager is a single shared instance that loads subscribed facilities from the local
 * SQLite table under App.DbLock. It can also wipe and rebuild that table from server DTOs, and it
 * announces reloads with SubscribedRefreshedEvent. SubscribeManager fetches all available
 * facilities over REST and attaches ToggleSubscribe to each one. That handler posts the
 * subscription change to the server, mirrors a successful result into the local database, and
 * reports any failure through MessageBus alert events.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Bribeto.Shared.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using SQLite;
using Xamarin.Forms;

namespace Bribeto.Shared;

public abstract class FacilityManager : ReactiveObject
{
    public delegate void OnLoadListComplete();

    /// <summary>
    /// Both implementations here invoke fn after the load attempt, whether it succeeded or not.
    /// </summary>
    public abstract void LoadList(FacilityModelProxyList list, OnLoadListComplete fn);
}

/// <summary>
///     A singleton of SubscribedList which represents the list of subscribed of the user
///     on the device
/// </summary>
public class SubscribedManager : FacilityManager
{
    /// <summary>
    /// Stays null until the first LoadAsync, so Facilities and SetCollection see null before that.
    /// </summary>
    protected List<FacilityModel> _subscribed; // specific to all subscribed

    // ReSharper disable once InconsistentNaming
    protected bool _isDirty = true;

    protected static SubscribedManager _instance; // initialized only when required

    public static SubscribedManager Instance => _instance ??= new SubscribedManager();

    protected SubscribedManager()
    {
    }

    public List<FacilityModel> Facilities => _subscribed;

    /// <summary>
    /// Without reload, the table is queried only when nothing is loaded yet. Because &amp;&amp;
    /// binds tighter than ||, the event is sent either on a reload or when the manager is dirty and
    /// rows exist. For example, a first load of zero rows sends nothing and stays dirty, and the
    /// next load that finds rows sends the event.
    /// </summary>
    public async Task LoadAsync(bool reload = false)
    {
        if (_subscribed == null || reload)
        {
            using (await App.DbLock.LockAsync())
            {
                _subscribed = await App.DbConnection.Table<FacilityModel>().ToListAsync();
            }

            if (_isDirty && _subscribed.Count > 0 || reload)
            {
                MessageBus.Current.SendMessage(new SubscribedRefreshedEvent());
                _isDirty = false;
            }
        }
    }

    public void SetCollection(FacilityModelProxyList list)
    {
        list.SetCollection(_subscribed);
    }

    protected async Task LoadListImplAsync(FacilityModelProxyList list, OnLoadListComplete fn)
    {
        try
        {
            await LoadAsync(true);
            // The list is set on the main thread. SetCollection itself also posts its assignment
            // there.
            Device.BeginInvokeOnMainThread(() => { list.SetCollection(_subscribed); });
        }
        finally
        {
            // Because this is in finally, the callback runs even when LoadAsync throws. The
            // exception then leaves the task handed to FireAndForgetSafeAsync.
            fn?.Invoke();
        }
    }

    public override void LoadList(FacilityModelProxyList list, OnLoadListComplete fn)
    {
        TaskUtilities.FireAndForgetSafeAsync(LoadListImplAsync(list, fn));
    }

    /// <summary>
    /// Keeps the rows for the facility Id 196423 and deletes the rest. The reload with reload=true
    /// always sends SubscribedRefreshedEvent.
    /// </summary>
    public async Task DeleteAllReloadAsync()
    {
        await DeleteAllRecordsAsync();
        await LoadAsync(true);
    }

    /// <summary>
    /// With includeDefault, both tables are emptied completely. Without it, only rows whose Id or
    /// FacilityId is 196423 remain. Any exception is swallowed, which also leaves _isDirty
    /// unchanged.
    /// </summary>
    protected async Task DeleteAllRecordsAsync(bool includeDefault = false)
    {
        try
        {
            using (await App.DbLock.LockAsync())
            {
                //  keep default in database
                if (includeDefault)
                {
                    await App.DbConnection.DeleteAllAsync<FacilityInfoItem>();
                    await App.DbConnection.DeleteAllAsync<FacilityModel>(); // all records
                }
                else
                {
                    await App.DbConnection.ExecuteAsync(
                        "DELETE FROM if WHERE FacilityId != 196423;");

                    await App.DbConnection.ExecuteAsync(
                        "DELETE FROM Facilities WHERE Id != 196423;");
                }
            }

            _isDirty = true;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Wipes both tables, including the default facility, and then inserts each DTO as a subscribed
    /// facility together with its links. The lock is taken once per facility, so other database
    /// users can run between facilities. Only SQLiteException is caught, logged and tracked; any
    /// other exception propagates and skips the reload below.
    /// </summary>
    public async Task ReplaceAll(List<FacilityDTO> FacilitiesDTO) // ReplaceAll new data (I.e. server is ALWAYS right)
    {
        try
        {
            await DeleteAllRecordsAsync(includeDefault:true);
            foreach (var FacilityDTO in FacilitiesDTO)
            {
                var facility = new FacilityModel(FacilityDTO);
                facility.Subscribed = 1;
                using (await App.DbLock.LockAsync())
                {
                    await App.DbConnection.InsertAsync(facility);
                    if (facility.Links != null)
                    {
                        await App.DbConnection.InsertAllAsync(facility.Links);
                    }
                }
            }
        }
        catch (SQLiteException e)
        {
            var msg = "EXCEPTION ReplaceAll: " + e.GetBaseException().Message;
            Console.WriteLine(msg);
            DependencyService.Get<IXAppInfo>().TrackEvent(msg);
        }
        // be sure db load BEFORE signaling that its complete
        _isDirty = true;
        await LoadAsync(true); // always reload ... load only occurs on reference to SubscribedManager.Facilities
    }

    /// <summary>
    /// Appends the facility Ids, separated by commas, to DefaultApiEndpoint. For example, Ids 5, 7
    /// and 9 give the endpoint path followed by 5,7,9?smenu=link. An empty list adds no Ids.
    /// ConfigureAwait(false) lets the continuations and the parse run off the caller's context.
    /// </summary>
    public static async Task<List<FacilityDTO>> GetFromServer(List<FInfo> finfos)
    {
        var cmd = "https://app.example/" + SubscribeManager.DefaultApiEndpoint;
        for (var i = 0; i < finfos.Count; i++)
        {
            cmd += finfos[i].Id.ToString();
            if (i + 1 < finfos.Count) cmd += ",";
        }

        cmd += "?smenu=link";
        var request = await App.restClient.GetStringAsync(cmd).ConfigureAwait(false);
        var responseString = request;
        return await Task.Run(() =>
        {
            return JsonConvert.DeserializeObject<List<FacilityDTO>>(responseString);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Fetches the facilities returned by the sub_or_admin=1 query and parses them on a thread-pool
    /// thread.
    /// </summary>
    public static async Task<List<FacilityDTO>> GetSubscribedOrIsAdminAsync()
    {
        var cmd = "https://app.example/" + "api/f/?sub_or_admin=1";
        var request = await App.restClient.GetStringAsync(cmd);
        var responseString = request;

        return await Task.Run(() =>
        {
            return JsonConvert.DeserializeObject<List<FacilityDTO>>(responseString);
        });
    }
}

/// <summary>
/// Handles the logic to get all available companies, and allow a user
/// to modify the users subscribed companies.
/// </summary>
public class SubscribeManager : FacilityManager
{
    /// <summary>
    /// Holds the last successful fetch, so FilterByText can refilter without another request.
    /// </summary>
    protected List<FacilityModel> UnfilteredList;

    // if a toggle occurred (to avoid unnecessary update of unchanged subscribed)
    protected bool subOrUnsubOccurred = false;

    public static string DefaultApiEndpoint = "api/f/";

    public bool SubOrUnsubOccurred
    {
        get
        {
            var ret = subOrUnsubOccurred;
            subOrUnsubOccurred = false;
            return ret;
        }
    }

    /// <summary>
    /// Set to +Id after a subscribe and -Id after an unsubscribe when NeedsRefreshOnSubscribe is
    /// true, so the sign tells observers the direction.
    /// </summary>
    private long? _lastChangedSubscribeId;

    public long? LastChangedSubscribeId
    {
        get => _lastChangedSubscribeId;
        set => this.RaiseAndSetIfChanged(ref _lastChangedSubscribeId, value);
    }

    /// <summary>
    /// Changing the value is what makes RaiseAndSetIfChanged notify. Null becomes 1, 5 becomes 6,
    /// and -5 becomes -4.
    /// </summary>
    protected void TriggerRefresh() => LastChangedSubscribeId = (LastChangedSubscribeId != null) ? LastChangedSubscribeId + 1 : 1;

    private string Endpoint;
    public SubscribeManager(string endpoint = null)
    {
        Endpoint = endpoint ?? DefaultApiEndpoint;
    }

    public void FilterByText(FacilityModelProxyList proxy, string txt)
    {
        // no need to requery, avoid blanking when filtering
        proxy.textFilter = txt;
        // If nothing has loaded yet, UnfilteredList is null and SetCollection produces an empty
        // list.
        proxy.SetCollection(UnfilteredList);
    }

    public override void LoadList(FacilityModelProxyList proxy, OnLoadListComplete fn)
    {
        // The whole fetch runs inside a main-thread callback. On failure, UnfilteredList keeps its
        // previous value.
        Device.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                List<FacilityModel> facilities = await GetAllFacilityItemsRest();
                UnfilteredList = facilities;
                proxy.SetCollection(facilities);
            }
            catch (Exception e)
            {
                var m = e.GetBaseException().Message;
                Console.WriteLine($@"SubscribeManager GetAllFacilityItemsRest: {m}");
                // A toast is shown only when the caller passed a callback. Otherwise the failure
                // is only logged.
                if (fn != null)
                {
                    var _toast = new Toaster();
                    _toast.Notify("Subscribe", App.TranslateException(m),
                        TimeSpan.FromSeconds(2));
                }
            }

            fn?.Invoke();
        });
    }

    protected async Task<List<FacilityModel>> GetAllFacilityItemsRest()
    {
        var facilities = new List<FacilityModel>();
        var cmd = "https://app.example/" + Endpoint + "?dflt=nav";
        var request = await App.restClient.GetStringAsync(cmd);
        foreach (var facilityDTO in await ParseFacility(request))
        {
            var facility = new FacilityModel(facilityDTO);
            // Each fetched model gets its own handler, so a toggle on any listed facility reaches
            // the server.
            facility.OnToggled += ToggleSubscribe;
            facilities.Add(facility);
        }

        return facilities;
    }

    private async Task<List<FacilityDTO>> ParseFacility(string json)
    {
        return await Task.Run(() => JsonConvert.DeserializeObject<List<FacilityDTO>>(json));
    }

    /// <summary>
    /// Runs as an async void handler, and every exception inside is caught and turned into an
    /// alert. The request uses the facility's current Subscribed value, so 1 posts true and
    /// anything else posts false.
    /// </summary>
    private async void ToggleSubscribe(Object sender, EventArgs e)
    {
        subOrUnsubOccurred = true;
        string alert = null;
        var facility = sender as FacilityModel;
        facility.IsBusy = true;
        try
        {
            var baseUri = "https://app.example/";
            var cmd = baseUri + $"f/{facility.Id}/subscribe/{(facility.Subscribed == 1 ? "true" : "false")}";
            List<KeyValuePair<string, string>> postData = new List<KeyValuePair<string, string>>();
            var response = await App.restClient.PostAsync(cmd, new FormUrlEncodedContent(postData));
            var respString = await response.Content.ReadAsStringAsync();
            try
            {
                // An empty or non-JSON body raises JsonReaderException, which is ignored, so alert
                // stays null.
                var json = JObject.Parse(respString);
                alert = json.SelectToken("alert").Value<string>();
            }
            catch (JsonReaderException)
            {
                // happens if the json doesn't exist
            }
            catch (Exception x)
            {
                System.Console.WriteLine("ToggleSubscribe parse: " + x.GetBaseException().ToString());
            }

            // The local database changes only when the status is a success and the body carried no
            // alert. A success reply that includes an alert leaves the database untouched.
            if (response.IsSuccessStatusCode)
            {
                if (alert == null)
                {
                    using (await App.DbLock.LockAsync())
                    {
                        if (facility.Subscribed == 1)
                        {
                            await App.DbConnection.InsertAsync(facility);
                            foreach (var link in facility.Links)
                            {
                                await App.DbConnection.InsertAsync(link);
                            }

                            if (facility.NeedsRefreshOnSubscribe())
                                LastChangedSubscribeId = facility.Id;
                        }
                        else
                        {
                            foreach (var link in facility.Links)
                            {
                                await App.DbConnection.DeleteAsync(link);
                            }

                            await App.DbConnection.DeleteAsync(facility);
                            if (facility.NeedsRefreshOnSubscribe())
                                LastChangedSubscribeId = -facility.Id;
                        }

                        // Sent after either a subscribe or an unsubscribe of a facility in this
                        // category.
                        if ((facility.Category == "Schools"))
                        {
                            MessageBus.Current.SendMessage(new BrandChangeEvent());
                        }
                    }
                }
            }
            else if (alert == null)
            {
                // A failure status without an alert is reported using the HTTP reason phrase.
                alert = response.ReasonPhrase;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($@"ToggleSubscribe: {ex}");
            alert = ex.GetBaseException().Message;
        }

        // Reached on every path because exceptions are caught above. Any non-empty alert sends
        // both a fail event and an alert event.
        facility.IsBusy = false;
        if (!string.IsNullOrEmpty(alert))
        {
            MessageBus.Current.SendMessage(new SubscribeFailEvent());
            MessageBus.Current.SendMessage(new AlertEvent
                { Title = "Subscribe/Unsubscribe", Alert = alert });
        }
    }
}
