/*
 * Keeps one shared cache of news messages. JSON fetched from the server is stored in
 * Settings.NewsList, parsed into AllNewsList and exposed through the ProxyList TargetList, which
 * can be filtered by facility name. GetData first shows whatever JSON is already stored, then
 * refreshes from the server, parses again and raises LoadingComplete with a success flag and a
 * status text. A user change clears the stored JSON and the last-modified value, so the next parse
 * gives an empty list. NewsModel describes one message and derives its list text, icon and image
 * sources from its JSON fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SQLite;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Dynamic;
using System.Web;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Net.Http.Headers;
using ReactiveUI;
using Bribeto.Shared.Events;

namespace Bribeto.Shared
{
    /// <summary>
    /// FaqItem and PrivacyItem add nothing to InfoMenu except mapping it to their own SQLite table
    /// names.
    /// </summary>
    [Table("ih")]
    public class FaqItem : InfoMenu
    {
    }

    [Table("ip")]
    public class PrivacyItem : InfoMenu
    {
    }

	public class NewsManager : ProxyList<NewsModel>
	{
		public event EventHandler<NewsLoadedEventArgs> LoadingComplete;

		protected static NewsManager _instance;

		/// <summary>
		/// The value is persisted through Settings rather than held in a field, so it outlives this
		/// instance.
		/// </summary>
		private DateTime LastModified
		{
			set { Settings.NewsListLastModified = value; } 
			get { return Settings.NewsListLastModified; } 
		}

		/// <summary>
		/// The instance is created lazily, without locking, on first access; creating it also
		/// subscribes to user changes and starts a first GetData.
		/// </summary>
		public static NewsManager Instance
		{
			get 
			{
				_instance = _instance ?? new NewsManager(); 
				return _instance; 
			}
		}

		protected IEnumerable<NewsModel> AllNewsList = new List<NewsModel>();

		protected NewsManager() : base()
		{
			MessageBus.Current.Listen<UserChangedEvent>().Subscribe(UserChangeEventHandler);

			// The first load is not awaited, and a failure is only written to the console.
			GetData().ContinueWith(task =>
			{
				if (task.Exception != null) System.Console.WriteLine("Exception in NewsManager(): {0}", task.Exception.Message);
			});
		}

		public void SafeRefresh()
		{
			// GetData is started from the main thread and not awaited; its errors are left to
			// TaskUtilities.FireAndForgetSafeAsync.
			Device.BeginInvokeOnMainThread(() =>
			{
				TaskUtilities.FireAndForgetSafeAsync(GetData());
			});
		}

		public void UserChangeEventHandler(Object sender)
		{
			// Clearing the stored JSON means that, until the server answers again,
			// GetNewsItemsAsync produces an empty list.
			LastModified = DateTime.MinValue;
			Settings.NewsList = "";
		}

		public bool HasItems()
		{
			return !AllNewsList.IsNullOrEmpty();
		}

		public NewsModel GetItem(long msg_id)
		{
			// The search covers the full list, not the filtered TargetList, and returns null when
			// no message has that id.
			return AllNewsList.FirstOrDefault(i => i.Id == msg_id);
		}

		public async Task GetData()
		{
			bool success = false;
			string status = "";

			try
			{
				// Parsing the stored JSON first lets stored messages appear before the network
				// call. A bad cache is logged and ignored so that the server fetch still runs.
				await GetNewsItemsAsync();
			}
			catch (Exception ex) // rather than flash a not connected, just ignore
			{
				System.Console.WriteLine("NewsManager.GetData: {0}", ex.Message);
			}

			try
			{
				// success becomes true only after both awaits complete; an empty result still
				// counts as success but gets a "No ..." status.
				await UpdateFromServerAsync();
				await GetNewsItemsAsync();

				success = true;

				if (!HasItems())
				{
					status = "No " + Bribeto.SharedResources.AppResources.Messages;
				}
			}
			catch (HttpRequestException ex)
			{
				System.Console.WriteLine(string.Format("NewsManager: {0}", ex.GetBaseException().Message));
				// A message containing "304 " is only logged, so status stays empty while success
				// stays false.
				if (!ex.Message.Contains("304 ", StringComparison.InvariantCulture))
				{
					status = App.TranslateException(ex.GetBaseException().Message);
				}
			}
			catch (Exception ex)
			{
				status = App.TranslateException(ex.GetBaseException().Message);
				System.Console.WriteLine(string.Format("NewsManager: {0} {1}", ex.GetType().Name, ex.GetBaseException().Message));
			}

			// The event is raised on the calling thread after every run, whatever the outcome;
			// NewsViewModel's handler moves to the main thread itself.
			if (LoadingComplete != null) 
			{
				LoadingComplete(this, new NewsLoadedEventArgs { 
					Success = success, 
					Status = status,
				});
			}
		}

		public async Task<string> UpdateFromServerAsync()
		{
			// The downloaded JSON replaces the stored list before it is returned, so a following
			// GetNewsItemsAsync parses the new data.
			string url = string.Format("{0}m", "https://portal.example/");
			string json = await App.restClient.GetStringAsync(url, "list_news_lastmod");
			Settings.NewsList = json;
			return json;
		}

		public async Task GetNewsItemsAsync()
		{
			var json = Settings.NewsList;
			// The list is reset before parsing so that an empty stored string gives an empty list
			// instead of the previous one.
			AllNewsList = new List<NewsModel>();

			if (!string.IsNullOrEmpty(json))
			{
				AllNewsList = await ParseNews(json);
			}

			// TargetList is reset to the unfiltered list, so a facility filter has to be applied
			// again after every load.
			TargetList = AllNewsList;
		}

        /// <summary>
        /// An empty short_name restores the full list. Otherwise only messages whose FName contains
        /// short_name as a case-sensitive substring are kept; Where is deferred, so the test runs
        /// whenever TargetList is enumerated.
        /// </summary>
        public void SetFacilityFilter(string short_name = "")
		{
            if (short_name == "")
            {
                TargetList = AllNewsList;
			}
            else
            {
                TargetList = AllNewsList.Where(i => i.FName.Contains(short_name));
            }
		}

		private async Task<List<NewsModel>> ParseNews(string json)
		{
			// Deserialisation runs on a thread-pool thread, and null JSON values are skipped,
			// leaving those properties at their defaults.
			return await Task.Run(() =>
			{
				return JsonConvert.DeserializeObject<List<NewsModel>>(json, 
				       							new JsonSerializerSettings { 
					NullValueHandling = NullValueHandling.Ignore 
				});
			});
		}
	}


	public class NewsModel
	{
		protected string icon;

		[JsonProperty("url")]
		public string Link { get; set; }

		[JsonProperty("date")]
		public string PublishDate { get; set; }
				
		[JsonProperty("sid")]
		public long Id { get; set; }

		[JsonProperty("f_id")]
		public long? FacilityId { get; set; }

		[JsonProperty("fname")]
		public string FName { get; set; }

		public string Title
		{
            get
            {
				// A message with the one fixed FacilityId checked by IsNotifyAll gets an empty
				// title; any other shows its FName with a space on each side, e.g. " Drama " for
				// "Drama".
				return IsNotifyAll() ? string.Empty : " " + FName + " ";
			}
		}

		public bool IsNotifyAll()
		{
            return FacilityId == 738747;
		}

		[JsonProperty("text")]
        public string Text { get; set; }

		public string TextForList
		{
			get
			{
                // Tags are stripped, "%20" becomes a space, leading whitespace and blank lines are
                // removed, and the result is cut to MAX_MSGLIST_TEXT_LENGTH characters plus an
                // ellipsis; e.g. "<p> Hi%20all</p>" becomes "Hi all".
                string result = Regex.Replace(Text, "<[^>]*>", string.Empty);
                result = Regex.Replace(result, "%20", " ");

				result = Regex.Replace(result, @"^\s+", string.Empty, RegexOptions.Singleline);
				result = Regex.Replace(result, @"^\s*\n$", string.Empty, RegexOptions.Multiline);

                if (result.Length > Config.MAX_MSGLIST_TEXT_LENGTH)
                {
                    return result.Substring(0, Config.MAX_MSGLIST_TEXT_LENGTH) + "…";
                }
				return result;
			}
		}

        public Int16 Notify { get; set; }
        [JsonProperty("icon")]
		public string Icon
		{
			get
			{
				// Order matters: "account" maps to "add" before any other non-empty icon is used
				// as-is. Without an icon, Notify above 1 gives "alert", exactly 1 gives "news",
				// and 0 or less gives "blank".
				if (icon == "account") {
                    return "add";
                }
                    if (!string.IsNullOrEmpty(icon)) { 
					return icon; 
				}

				if (Notify > 1) { return "alert"; }
				if (Notify == 1) { return "news"; }

				return "blank";
			}
			set { icon = value; }
		}

        public bool HasImage()
		{
            var image = GetFirstImage();
			return image != null;
        }

        /// <summary>
        /// Returns the first attachment whose IsImage is true, or null when Attachments is null or
        /// holds no image.
        /// </summary>
        public Attachment GetFirstImage()
		{
            if (Attachments != null)
            {
                foreach(var att in Attachments)
				{
					if (att.IsImage()) { return att; }
				}
			}
            return null;
		}

		[JsonProperty("atts")]
		public Attachment[] Attachments { get; set; }

		public ImageSource AttachmentSource
		{
            get
            {
				var img = GetFirstImage();
				// The image Url is passed to the Uri constructor, which throws unless it is an
				// absolute URI; a message without an image gets the local blank.png.
				if (img != null)
				{
					string url = img.Url;
					var _source = new UriImageSource
					{
						Uri = new Uri(url),
					};
					_source.CachingEnabled = false;
					_source.CachingEnabled = false;
					return _source;
				}
				else
				{
					return ImageSource.FromFile("blank.png");
				}
			}
		}

		public ImageSource IconSource
		{
			get
			{
				// The icon name becomes a bundled file name, e.g. Notify 2 with no icon gives
				// "alert.png".
				string url = Icon + ".png";
				return ImageSource.FromFile (url);
			}
		}
	}
}
