/*
 * Keeps the user's activity list as a single shared instance, using the JSON string stored in
 * Settings.ActivityList as its only source. GetDataAsync first rebuilds the lists from that cached
 * JSON. It then downloads fresh JSON, stores it in Settings and rebuilds again. Each rebuild fills
 * two views: TargetList, which groups activities by DateHeader in date and start order, and
 * TargetList2, which is keyed by local calendar date. MessageBus events trigger reloads: a user
 * change first empties the cache, and an activity add or change simply reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bribeto.Shared.Events;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Plugin.Calendar.Models;

namespace Bribeto.Shared;

public class ActivitiesLoadedEventArgs : EventArgs
{
    public bool Success { get; set; }
}

public class ActivityManager : ProxyList<Grouping<String, ActivityModel>>
{
    public static ActivityManager Instance
    {
        get
        {
            // Created on first access; every later access returns the same object.
            _instance = _instance ?? new ActivityManager();
            return _instance;
        }
    }

    /// <summary>
    /// _instance is checked before Instance creates it, so a background load starts only when no
    /// instance existed yet. The load is fire-and-forget, so the caller may get the instance before
    /// its lists are filled.
    /// </summary>
    public static ActivityManager GetInstance_EnsureLoaded()
    {
        if (_instance == null)
            TaskUtilities.FireAndForgetSafeAsync(Instance.GetDataAsync());
        return Instance;
    }

    // preserve summary list
    public EventCollection TargetList2 = new EventCollection();
    protected static ActivityManager _instance; // initialized only when required

    protected ActivityManager()
    {
        // The subscriptions are made once, in the constructor, and stay attached for the life of
        // the instance.
        MessageBus.Current.Listen<UserChangedEvent>().Subscribe(UserChangeEventHandler);
        MessageBus.Current.Listen<UserActivityAddChangeEvent>().Subscribe(AddChangeEventHandler);
        // This logging handler also means LoadingComplete always has a subscriber when
        // GetDataAsync invokes it.
        LoadingComplete += (sender, e) => { Console.WriteLine("ActivityManager.LoadingComplete: {0}", e.Success); };
    }

    public event EventHandler<ActivitiesLoadedEventArgs> LoadingComplete; // convey fail or success info on GetDataAsync

    private DateTime LastModified
    {
        get => Settings.ActivityListLastModified;
        set => Settings.ActivityListLastModified = value;
    }

    public void UserChangeEventHandler(object sender)
    {
        Device.BeginInvokeOnMainThread(async () =>
        {
            // Clearing the cached JSON first makes the first step of GetDataAsync produce empty
            // lists, so the previous user's activities disappear before the server fetch
            // completes.
            Settings.ActivityListLastModified = DateTime.MinValue;
            Settings.ActivityList = "";
            await GetDataAsync();
        });
    }

    public void AddChangeEventHandler(object sender)
    {
        TaskUtilities.FireAndForgetSafeAsync(GetDataAsync());
    }

    public async Task GetDataAsync()
    {
        // Becomes true only when both the download and the reparse of the new JSON complete.
        bool newData = false;
        try
        {
            // Shows the cached data at once; a failure here is only logged, so the server step
            // still runs.
            await GetActivityItemsAsync();
        }
        catch (Exception e)
        {
            Console.WriteLine("ActivityManager.GetDataAsync: {0}", e.Message);
        }

        try
        {
            await UpdateFromServerAsync();
            await GetActivityItemsAsync();
            newData = true;
        }
        catch (Exception e)
        {
            Console.WriteLine($@"ActivityManager: {e.Message}");
        }
        finally
        {
            // Raised from finally, so it fires on every path, with Success false if the second
            // block threw.
            LoadingComplete.Invoke(this, new ActivitiesLoadedEventArgs { Success = newData });
        }
    }

    public static async Task<string> UpdateFromServerAsync()
    {
        const bool addDisplaymodeHtml = true; // Server changes the dfmt to the "old" html version
        string url = "https://app.example/a?ua=1&v=2" + (addDisplaymodeHtml ? "&dfmt=html" : "");
        // The reply replaces the cached JSON before returning, so a following
        // GetActivityItemsAsync parses the new data.
        string json = await App.restClient.GetStringAsync(url, "list_activity_lastmod");
        Settings.ActivityList = json;
        return json;
    }

    public async Task GetActivityItemsAsync()
    {
        string json = Settings.ActivityList;
        var myEvents = new List<ActivityModel>();
        // Null or empty cached JSON skips parsing and leaves an empty list, so both TargetList and
        // TargetList2 end up empty.
        if (!string.IsNullOrEmpty(json))
        {
            myEvents = await ParseActivity(json);
        }

        // GroupBy keeps both the first-seen order of keys and the element order, so sorting first
        // puts the groups in date order and each group in start order. For example, items at 14:00
        // and 09:00 on one date form one group with 09:00 first.
        var sortedEvents = myEvents.OrderBy(a => a.Date)
            .ThenBy(a => a.Start24)
            .GroupBy(a => a.DateHeader);
        TargetList = sortedEvents.Select(activityGroup => new Grouping<String, ActivityModel>(activityGroup.Key, activityGroup));

        // Keyed by the local date, without the time; activities that share a date are added to one
        // list in their received order.
        TargetList2.Clear();
        foreach (var activity in myEvents)
        {
            List<ActivityModel> al;
            if (TargetList2.ContainsKey(activity.DateAsLocalTimeObj.Date))
            {
                al = TargetList2[activity.DateAsLocalTimeObj.Date] as List<ActivityModel>;
            }
            else
            {
                al = new List<ActivityModel>();
                TargetList2[activity.DateAsLocalTimeObj.Date] = al;
            }

            al.Add(activity);
        }
    }

    private async Task<List<ActivityModel>> ParseActivity(string json)
    {
        // Deserialization runs on a thread-pool thread. Ignore leaves a property at its default
        // when the JSON value for it is null.
        return await Task.Run(() =>
        {
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling =NullValueHandling.Ignore
            };
            return JsonConvert.DeserializeObject<List<ActivityModel>>(json, jsonSettings);
        });
    }

    /// <summary>
    /// Returns the first group whose first item's Date string compares at or after the date
    /// formatted as yyyy-MM-dd. With prev, it returns the last group strictly before that date. If
    /// no group qualifies, it returns null. This depends on TargetList being in ascending date
    /// order, which GetActivityItemsAsync ensures. If the target day has no group, the next later
    /// day's group is returned.
    /// </summary>
    public Grouping<String, ActivityModel> GetActivityGroup(DateTime date, bool prev = false)
    {
        var targetDateString = $"{date:yyyy-MM-dd}";
        Grouping<String, ActivityModel> ingroup;
        if (!prev)
        {
            ingroup = TargetList.FirstOrDefault(i => string.Compare(i.First().Date, targetDateString) >= 0);
        }
        else
        {
            ingroup = TargetList.LastOrDefault(i => string.Compare(i.First().Date, targetDateString) < 0);
        }

        return ingroup;
    }
}
