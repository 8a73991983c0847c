/*
 * Singleton that holds the app's message list. Each load first shows the JSON cached in Settings.
 * It then downloads a fresh list, caches and reparses it, and raises LoadingComplete with the
 * outcome. Parsed messages live in AllNewsList. TargetList is derived from it, with an optional
 * facility filter, and is assigned on the main thread. A UserChangedEvent on the message bus
 * clears the cache and the stored timestamp.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Plugin.Connectivity;
using Bribeto.Shared.Events;
using Bribeto.SharedResources;
using ReactiveUI;

namespace Bribeto.Shared
{
    public class NewsLoadedEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public string Status { get; set; }
    }

    public class MsgManager : ProxyList<MsgModel>
    {
        /// <summary>
        /// Created lazily by Instance, and the constructor starts the first load.
        /// </summary>
        protected static MsgManager _instance;

        protected MsgManager()
        {
            MessageBus.Current.Listen<UserChangedEvent>().Subscribe(UserChangeEventHandler);
            // The first load runs unawaited, and its faults are only logged.
            GetData().ContinueWith(task =>
            {
                if (task.Exception != null)
                {
                    Console.WriteLine("Exception in NewsManager(): {0}", task.Exception.Message);
                }
            });
        }

        #region " Properties "

        public event EventHandler<NewsLoadedEventArgs> LoadingComplete;
        /// <summary>
        /// Persisted in Settings; in this code it is only reset, on user change.
        /// </summary>
        DateTime LastModified
        {
            get { return Settings.NewsListLastModified; }
            set { Settings.NewsListLastModified = value; }
        }

        public static MsgManager Instance
        {
            get
            {
                _instance = _instance ?? new MsgManager();
                return _instance;
            }
        }
        #endregion

        #region " Members "
        /// <summary>
        /// Starts empty and is replaced, not mutated, on each parse.
        /// </summary>
        protected IEnumerable<MsgModel> AllNewsList = new List<MsgModel>();
        /// <summary>
        /// Null means no filter; it is set through SetFacilityFilter.
        /// </summary>
        protected long? FacilityId = null;
        #endregion

        #region " Methods "

        public void SafeRefresh()
        {
            // Starts GetData from the main thread as fire-and-forget, and FireAndForgetSafeAsync
            // handles its errors.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                #pragma warning disable 4014 // Ignore warning because we want this to be a Fire-and-Forget
                GetData().FireAndForgetSafeAsync();
                #pragma warning restore 4014
            });
        }

        public void UserChangeEventHandler(object sender)
        {
            // With the cache cleared, the next GetData shows an empty list until the server
            // responds.
            LastModified = DateTime.MinValue;
            Settings.NewsList = "";
        }

        public bool HasItems()
        {
            return !(AllNewsList.IsNullOrEmpty());
        }
        public MsgModel GetItem(long msg_id)
        {
            return AllNewsList.FirstOrDefault(i => i.Id == msg_id);
        }

        /// <summary>
        /// Runs in two phases: the cached JSON first so the list fills quickly, then the server. A
        /// failure in the first phase is logged and does not stop the second.
        /// </summary>
        public async Task GetData()
        {
            bool success = false;
            string status = "";
            try
            {
                await GetNewsItemsAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("NewsManager.GetData: {0}", ex.Message);
            }
            try
            {
                await UpdateFromServerAsync();
                await GetNewsItemsAsync();
                // success becomes true only when both the download and the reparse finish. An
                // empty list still counts, with a "No" plus messages status.
                success = true;
                if (!HasItems())
                {
                    status = "No " + AppResources.Messages;
                }
            }
            catch (System.Net.Http.HttpRequestException httpex)
            {
                Console.WriteLine(string.Format("NewsManager: {0}", httpex.GetBaseException().Message));
                // A message containing "304 " is treated as not modified: status stays empty,
                // success stays false, and the list from the cache remains.
                if (!httpex.Message.Contains("304 ", StringComparison.InvariantCulture))
                {
                    status = App.TranslateException(httpex.GetBaseException().Message);
                }
            }
            catch (Exception ex)
            {
                status = App.TranslateException(ex.GetBaseException().Message);
                Console.WriteLine(string.Format("NewsManager: {0} {1}", ex.GetType().Name, ex.GetBaseException().Message));
            }

            // Raised once per GetData, whatever happened.
            if (LoadingComplete != null)
            {
                LoadingComplete(this, new NewsLoadedEventArgs() { Success = success, Status = status });
            }
        }

        public async Task<string> UpdateFromServerAsync()
        {
            string url = string.Format("{0}m", "https://app.example/"); // List collection url
            // A key string goes to the REST client with the request. The raw body replaces the
            // cached JSON, which GetNewsItemsAsync then parses.
            var responseBody = await App.restClient.GetStringAsync(url, "list_news2_lastmod");
            Settings.NewsList = responseBody;
            return responseBody;
        }
        public async Task GetNewsItemsAsync()
        {
            var json = Settings.NewsList;
            // The list is emptied before parsing, so an empty cache yields an empty list rather
            // than the old one.
            this.AllNewsList = new List<MsgModel>();
            if (!string.IsNullOrEmpty(json))
            {
                AllNewsList = await ParseNews(json);
            }
            // TargetList is recomputed on the main thread after each parse.
            Device.BeginInvokeOnMainThread( () => { UpdateTargetList(); } );
        }

        public void UpdateTargetList()
        {
            if (!FacilityId.HasValue)
            {
                TargetList = AllNewsList;
                return;
            }
            // Where is deferred and reads the FacilityId field when enumerated. E.g. with filter
            // 7, only messages whose FacilityIds contain 7 remain.
            TargetList = AllNewsList.Where(i => i.FacilityIds.Contains(FacilityId.Value));
        }

        public void SetFacilityFilter(long? facilityId = null)
        {
            FacilityId = facilityId;
            UpdateTargetList();
        }

        async Task<List<MsgModel>> ParseNews(string json)
        {
            // Deserialization runs on the thread pool. JSON nulls are ignored, so model defaults
            // stay in place.
            return await Task.Run(() =>
            {
                return JsonConvert.DeserializeObject<List<MsgModel>>(json
            , new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                }     
                );
            });
        }
        #endregion
    }
}
