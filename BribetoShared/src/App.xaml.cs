/*
 * Runs the Xamarin.Forms application: construction registers the static Instance, and OnStart sets
 * culture, loads cookies and migrates the SQLite schema before creating the AppShell root page. On
 * resume, a ResumeEvent is published and a background task re-registers the app when the last
 * registration is old enough. Otherwise it only refreshes messages. Static members lazily create
 * and share one REST client, database connection and async lock. After registration,
 * OnAppRegComplete shows either a calendar notice or a sign-in tip on the main thread.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using Xamarin.Forms;
using Bribeto.Shared.Events;
using System.Reactive;
using System.Threading;
using System.Globalization;
using System.Timers;
using System.Text.RegularExpressions;
using SQLite;
using Newtonsoft.Json;
using System.Linq;
using System.Text;

namespace Bribeto.Shared
{
	public partial class App : Application
	{
		public App()
		{
			// Set before InitializeComponent so that static access through Instance works even if
			// the XAML load fails, since that failure is only logged.
			Instance = this;
			// Lets the static Regex methods keep up to 30 parsed patterns cached instead of the
			// default 15.
			Regex.CacheSize = 30;
			try {
				InitializeComponent();
			} catch( Exception ex) {
				Console.WriteLine(ex.GetBaseException().Message);
			}
		}


		public const string PREFS_PUSHTOKEN = "pushtoken";
		public const string PREFS_TOKEN_REASON = "tokenr";
		public const string PREFS_LAST_TAB_CALENDAR = "last_tab_cal";

		#region Start Up
		protected override async void OnAppLinkRequestReceived(Uri uri)
		{
			// The URI is lowercased before the ordinal prefix check. Links outside Config.URL_BASE
			// return early without reaching the base handler.
			if (!uri.ToString().ToLowerInvariant().StartsWith(Config.URL_BASE, StringComparison.Ordinal))
			{
				return;
			}

			// Replace removes every occurrence of the base, leaving a Shell route; URL_BASE
			// followed by "signin" becomes "signin".
			var lnk = uri.ToString().Replace(Config.URL_BASE, string.Empty).Trim();
			try {
				await Shell.Current.GoToAsync(lnk);
			} catch (Exception ex) {
				Console.WriteLine("OnAppLinkRequestReceived: " + ex.GetBaseException().Message);
			}

			base.OnAppLinkRequestReceived(uri);
		}

		protected override void OnStart()
		{
			// Runs first so the culture is set and the migration has finished before any page
			// built by AppShell touches resources or the database.
			InitNonUI();

			// The root page of your application
			MainPage = new AppShell();
			// homeView backs RootPage and Navigation, which return null or fail until this
			// assignment.
			homeView = MainPage;
		}

		protected override void OnSleep()
		{
			try
			{

			}
			catch (Exception ex)
			{
				Console.WriteLine("OnSleep: " + ex.GetBaseException().Message);
			}
		}

		protected override void OnResume()
		{
			try
			{
				MessageBus.Current.SendMessage(new ResumeEvent());
				// The task is not awaited, so its own try/catch is the only place its exceptions
				// are handled.
				Task.Run(async () =>
				{
					try
					{
						var now = DateTime.UtcNow;
						// Re-registers only when the last registration is older than
						// RESUME_APPREG_SECS. With 600 seconds, a registration 15 minutes old
						// triggers the delayed re-register, and one 5 minutes old does not.
						if (AccountManager.Instance.LastRegistered < (now - TimeSpan.FromSeconds(Config.RESUME_APPREG_SECS)))
						{
							await Task.Delay(TimeSpan.FromSeconds(Config.RESUME_DELAY_SECS));
							AccountManager.ResetInitialLaunch();
							await AccountManager.Instance.AppRegisterWithPromptToRetry(RootPage, true);
						}
						else
						{
							Console.WriteLine("Resume: skip appreg");
							// On the skip path, messages are refreshed only when a launch message
							// id is set.
							if (Instance.LaunchMsgId != null)
							{
								MsgManager.Instance.SafeRefresh();
							}
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine("OnResume task: " + ex.GetBaseException().Message);
					}
				}).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Console.WriteLine("OnResume: " + ex.GetBaseException().Message);
			}
		}

		public static float FontScale = 1;

		static public string Xlate(string key)
		{
			// A missing resource returns the key itself, so Xlate("Foo") yields "Foo" rather than
			// null.
			return SharedResources.AppResources.ResourceManager.GetString(key) ?? key;
		}

		public static App Instance { get; set; }
		public long? LaunchMsgId { get; set; }

		#endregion

		#region globals

		/// <summary>
		/// A count of one lets only one awaited dialog hold it at a time, so the sign-in tip waits
		/// for any other holder.
		/// </summary>
		public readonly SemaphoreSlim DialogSemaphore = new SemaphoreSlim(1, 1);

		static RestClient _restClient;
		public static RestClient restClient => _restClient = _restClient ?? new RestClient();

		static SQLiteAsyncConnection _dbConnection;
		/// <summary>
		/// Obtained from the platform IAllaNorDB service on first access. At start-up DbMigrate is
		/// the first caller.
		/// </summary>
		public static SQLiteAsyncConnection DbConnection => _dbConnection = _dbConnection ?? DependencyService.Get<IAllaNorDB>().GetDatabaseConnection();

		static AsyncLock _dbLock;
		public static AsyncLock DbLock => _dbLock = _dbLock ?? new AsyncLock();

		static Page homeView;
		public static Page RootPage => homeView;
		/// <summary>
		/// Casts RootPage to AppShell, so it is valid only after OnStart.
		/// </summary>
		public static INavigation Navigation => ((AppShell)RootPage).Navigation;
		public static INavigation NavigationPage { get; set; }

		/// <summary>
		/// Background fetch: loads the messages, so a notification badge or the next start has them.
		/// </summary>
		public static Task PerformFetch()
		{
			return MsgManager.Instance.GetData();
		}

		public static bool UseAnimation()
		{
			return true;
		}

		public static string TranslateException(string msg)
		{
			// Checks run in order and the first match wins. Unmatched messages are returned
			// unchanged.
			if (msg.Contains("No such host is known") || msg.Contains("NameResolutionFailure"))
			{
				msg = "Unable to connect to the Internet.";
			}
			else if (msg.Contains("a disposed object"))
			{
				msg = "Error #DO";
			}
			else if (msg.Contains("A task was canceled"))
			{
				msg = "Unable to reach the server.";
			}

			return msg;
		}

		public static string MakeTitle(string title)
		{
			return $"Northview Hawks";
		}

		public static void NotImplementedAlert()
		{
			try {
				var toaster = new Toaster();
				toaster.Notify("Feature unavailable", "This will be available in an update soon.", TimeSpan.FromSeconds(2), null, false);
			} catch (Exception ex) {}
		}

		public static void NotSignedInAlert()
		{
			try {
				var toaster = new Toaster();
				toaster.Notify("Sign In", "Please Sign In to use this feature.", TimeSpan.FromSeconds(2), null, false);
			}
			catch (Exception ex) { }
		}

		public static async Task SignInPrompt(string title = null)
		{
			try
			{
				title = title ?? SharedResources.AppResources.SignIn;
				// DisplayAlert returns true for "OK", which navigates to the "signin" route.
				var doIt = await RootPage.DisplayAlert(title, "Please Sign In to use this feature.", "OK", "Cancel");
				if (doIt)
				{
					await Shell.Current.GoToAsync("signin");
				}
			}
			catch (Exception ex) { }
		}

		public static bool ShowedSigninTip = false;
		async protected Task SignInTipIfNeeded(long? sid)
		{
			// Shows the tip at most once per process, and only when no sid arrived but a signed-in
			// sid is already stored.
			if (sid == null && !ShowedSigninTip && Settings.SignedInUserSid != null)
			{
				ShowedSigninTip = true;
				await DialogSemaphore.WaitAsync();
				bool isok = await RootPage.DisplayAlert(Config.SIGNIN_LBL, $"To make full use of the app, you must sign in{(Config.REGISTER_URL != null ? " or create an account" : "")}. Do you want to do that now?", "Yes", "No");
				DialogSemaphore.Release();
				if (isok)
				{
					// Accepting stores -1 instead of null.
					sid = -1;
					MessageBus.Current.SendMessage(new NavigateEvent() { MenuType = MenuType.SignIn });
				}
			}
			// The sid is stored whether or not the tip was shown.
			Settings.SignedInUserSid = sid;
		}

		public void OnAppRegComplete(long? sid)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// A non-empty DeviceCalendarId takes priority. On that path the sid is not stored
				// by SignInTipIfNeeded.
				if (!string.IsNullOrEmpty(Settings.DeviceCalendarId))
				{
					await NewWebCalPrompt();
				}
				else
				{
					await SignInTipIfNeeded(sid);
				}
			});
		}

		protected async Task NewWebCalPrompt()
		{
			var viewCal = await RootPage.DisplayAlert("Update", "We've improved how your Northview Hawks calendar events are shared with your Calendar app.\n\nTo continue to see these events there, tap the ↑ icon in the top right of the Calendar screen.", "OK", "Later");
			// Records the choice, for example "NewWebCalPrompt_True".
			DependencyService.Get<IXAppInfo>().TrackEvent($"NewWebCalPrompt_{viewCal}");
			if (viewCal) {
				// Clearing the id sends later OnAppRegComplete calls to the sign-in tip path
				// instead.
				Settings.DeviceCalendarId = string.Empty;
			}
		}
		#endregion

		public void InvokeInitialAppReg()
		{
			AccountManager.Instance.AppRegisterWithPromptToRetry(RootPage, false).FireAndForgetSafeAsync();
		}

		#region non-UI
		protected static void InitNonUI()
		{
			// set up localization
			try {
				// The device culture drives Xlate lookups. On failure the resources keep their
				// default culture.
				SharedResources.AppResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			}
			catch(Exception ex) {
				System.Console.WriteLine("GetCurrentCultureInfo: {0}", ex.Message);
			}

			// load cookies from disk
		    if( PersistentCookieHandler.Instance != null )
                PersistentCookieHandler.Instance.Load();
            if( PersistentCookieHttpClientHandler.Instance != null )
                PersistentCookieHttpClientHandler.Instance.Load();

			// Blocks until migration completes. Running it through Task.Run keeps the await
			// continuations off the calling thread's context.
			Task.Run(async () => await DbMigrate()).Wait();
		}

		protected static async Task DbMigrate()
		{
			await DbConnection.RunInTransactionAsync((db) =>
			{
				// A new database reports user_version 0. If the facility table is missing, the
				// three tables are created. If it exists, the IsAdmin column is added. A version
				// of 1 skips both branches.
				var v = db.ExecuteScalar<int>("pragma user_version;");
				if( v == 0 ) {
					int tc = db.ExecuteScalar<int>($"SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = '{FacilityModel.TableName}';");
					if (tc == 0) {
						db.CreateTable<FacilityModel>();
						db.CreateTable<FacilityInfoItem>();
                        db.CreateTable<AccountModel>();
					} else {
						db.Execute($"ALTER TABLE {FacilityModel.TableName} ADD IsAdmin INTEGER NOT NULL DEFAULT 0");
						DependencyService.Get<IXAppInfo>().TrackEvent("DbMigrate-v1");
					}
				}
				// This runs inside the transaction, so a failed step rolls back the version as
				// well as the schema change.
				db.Execute("pragma user_version = 1;");
			});
		}
		#endregion

		#region timer stuff
		protected System.Timers.Timer TestPushTimer;
		protected void StartPushSimulation()
		{
			// Fires every 5000 ms on a thread-pool thread until stopped, publishing the same
			// PushEvent on each tick.
			TestPushTimer = new System.Timers.Timer()
			{
				Interval = 5000,
				AutoReset = true
			};
			TestPushTimer.Elapsed += (sender, e) => {
				var pe = new PushEvent("[Tester] This is a test <strong> {} \"with quotes\".", "");
				pe.Sid = 18850191;
				pe.ChatId = 18850170;
				MessageBus.Current.SendMessage(pe);
			};

			TestPushTimer.Start();
		}
		#endregion
	}
}
