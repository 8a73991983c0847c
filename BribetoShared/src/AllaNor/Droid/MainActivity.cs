/*
 * Android launch activity that hosts the shared Xamarin.Forms app and links it to push messaging.
 * It creates two notification channels, then loads the app with a message id taken from the launch
 * intent's "sid" extra. Push-token events arrive on the ReactiveUI message bus and are saved to
 * preferences before registration is triggered. When no token is saved and the network is up, a
 * one-shot timer tries Firebase again after six seconds and registers anyway if that fails. Other
 * lifecycle overrides pass permission and activity results to plugins and pause or resume the
 * latest web view.
 */
using System;
using System.Timers;
using System.Threading.Tasks;
using System.Linq;

using Android.Gms.Extensions;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.App;
using Android.Gms.Common;
using Java.Interop;
using AndroidX.Core.SplashScreen;


using Firebase.Messaging;
using Firebase.Analytics;
using Xamarin.Forms.Internals;
using Plugin.CurrentActivity;
using Microsoft.Identity.Client;
using Xamarin.Essentials;
using Plugin.Permissions;

using ReactiveUI;

using Bribeto.Shared.Events;

using Plugin.Connectivity;
using Bribeto.Shared;
using Bribeto.Droid;
using XamarinShortcutBadger;

namespace AllaNor.Droid
{
	/// <summary>
	/// SingleTask means a launch while an instance exists goes to OnNewIntent instead of creating
	/// another activity. The listed config changes are handled in place without recreating the
	/// activity, and the intent filter lets view links with the three schemes open it.
	/// </summary>
	[Activity (Label = "@string/app_name", 
		Theme = "@style/Theme.AllaNor",
		MainLauncher = true, 
		Icon = "@mipmap/launcher_grad", 
		LaunchMode = LaunchMode.SingleTask,
		ScreenOrientation = ScreenOrientation.Portrait,
		HardwareAccelerated = true,
		ConfigurationChanges = ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.UiMode | ConfigChanges.FontScale)]
	[IntentFilter(new[] { Android.Content.Intent.ActionView },
				 Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
				 DataSchemes = new[] { "allanor", "funtimegift" ,"ispeakandsmiled" })]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		// Channel ids are created in OnCreate; on API 26 and later a notification must name an
		// existing channel to be shown.
		internal static readonly string CHANNEL_NOTIFY_ID = "chan_notify";
		internal static readonly string CHANNEL_NOTIFYSOUND_ID = "chan_notifysound";

		// Created only when no token is saved and the device is connected; otherwise stays null.
		protected Timer deviceTokenTimer;
		// Kept so OnDestroy can dispose the bus subscription made in OnCreate.
		protected IDisposable pushRegistrationSubscription;

		protected static int CompileTimeConfigCheck_GCM_ID()
		{
			return 0;
		}

		// The task completes with true only from the positive button; if the dialog is dismissed
		// another way, the task stays incomplete.
		public Task<bool> AlertAsync(string title, string message, string positiveButton)
		{
			TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
			using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
			{
				builder.SetTitle(title);
				builder.SetMessage(message);
				builder.SetPositiveButton(positiveButton, (sender, args) =>
				{
					tcs.TrySetResult(true);
				});
				builder.Show();
			}
			return tcs.Task;
		}

		// The alert is started but not awaited, so this returns at once with the availability
		// result.
		public bool IsPlayServicesAvailable()
		{
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (resultCode != ConnectionResult.Success)
			{
				var textError = "Some app features, such as Push Notifications, may be unavailable because Google Play Services is not installed on this device.\n\n" + GoogleApiAvailability.Instance.GetErrorString(resultCode);
				AlertAsync("Google Play Services", textError, Bribeto.SharedResources.AppResources.OK);
				
			}
			return resultCode == ConnectionResult.Success;
		}

        // Does nothing below API 26, where channels do not exist.
        private void CreateNotificationChannel(string id, string name, string description, NotificationImportance importance)
        {
			if((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                var channel = new NotificationChannel(id, new Java.Lang.String(name), importance);
                channel.Description = description;

                var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                notificationManager.CreateNotificationChannel(channel);

            }
        }
        // A null event or empty token only logs an analytics event. A token equal to the saved one
        // is ignored, so repeated events register once; for example, saved "a" plus incoming "b"
        // stores "b" and calls AppRegister.
        public void PushNotificationRegistrationEventHandler(object message)
        {
            PushNotificationRegistrationEvent evnt = message as PushNotificationRegistrationEvent;
            if (evnt == null || evnt.DeviceToken == "")
            {
                FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext).LogEvent("ftx_DroidUnexpectedBlankToken");
                return;
            }
            String prevTok = Xamarin.Essentials.Preferences.Get(Bribeto.Shared.App.PREFS_PUSHTOKEN, "");
            if (prevTok != evnt.DeviceToken)
            {
                Console.WriteLine("PushNotificationRegistrationEventHandler setting token");
                Xamarin.Essentials.Preferences.Set(Bribeto.Shared.App.PREFS_PUSHTOKEN, evnt.DeviceToken);
                AppRegister();
            }


        }

		// Because of SingleTask, tapping a notification while the app runs arrives here, and a
		// "sid" extra becomes an OpenNewsEvent for the shared app.
		protected override void OnNewIntent(Android.Content.Intent intent)
		{
			Console.WriteLine("OnNewIntent");
			base.OnNewIntent(intent);

			Int64? msgId = HandleIntentParams(intent);
			if(msgId != null)
			{
				var itemConsumed = new OpenNewsEvent { MsgId = msgId.Value };
				MessageBus.Current.SendMessage(itemConsumed);
			}

		}

		// Returns the first "sid" extra parsed as a 64-bit integer, or null if there are no extras
		// or no such key. The value must be a decimal integer string, or Int64.Parse throws.
		protected Int64? HandleIntentParams(Android.Content.Intent intent)
		{
			if (intent.Extras != null)
			{
				foreach (var key in intent.Extras.KeySet())
				{
					var value = intent.Extras.GetString(key);
					Log.Debug("ftx3", "Key: {0} Value: {1}", key, value);
					if (key == "sid")
					{
						Console.WriteLine("HandleIntentParams: {0}", value);
						return Int64.Parse(value);
					}
				}
			}
			return null;
		}
		protected override void OnCreate (Bundle bundle)
		{

			// Marks every unobserved task exception as observed and writes it to the console.
			System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
			{
				eventArgs.SetObserved();
				Console.WriteLine("Main: Observed {0}", eventArgs.ToString());
			};


            // The AndroidX splash screen has to be installed before base.OnCreate.
            SplashScreen.InstallSplashScreen(this);

            // Subscribed before LoadApplication, so token events raised during app start already
            // reach the handler.
            pushRegistrationSubscription = MessageBus.Current.Listen<PushNotificationRegistrationEvent>().Subscribe(PushNotificationRegistrationEventHandler);


            // FormsAppCompatActivity reads these layouts in base.OnCreate, so they are set first.
            TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			base.OnCreate (bundle);

			global::Xamarin.Forms.Forms.Init (this, bundle);
			Xamarin.Essentials.Platform.Init(this, bundle);

            CreateNotificationChannel(CHANNEL_NOTIFY_ID, "Regular Notifications", "Notifications that may be lower priority.", NotificationImportance.Default);
			CreateNotificationChannel(CHANNEL_NOTIFYSOUND_ID, "Important Alerts", "Notifications that may be higher priority.", NotificationImportance.High);

			// Set before the App is constructed so shared code sees the system font scale from the
			// start.
			Bribeto.Shared.App.FontScale = this.Resources.Configuration.FontScale;
			var app = new Bribeto.Shared.App();
            // Covers cold starts from a notification; later launches are handled by OnNewIntent.
            app.LaunchMsgId = HandleIntentParams(this.Intent);
            LoadApplication(app);
            // Each toast of the shared app is shown as an Android toast.
            Xamarin.Forms.MessagingCenter.Subscribe<Toaster>(this, Toaster.ToastSignalName, toaster =>
                Toast.MakeText(this, toaster.Title + ": " + toaster.Description, ToastLength.Long).Show());


            // The result is ignored; only the alert matters here.
            IsPlayServicesAvailable();

			// Clears shown notifications and the launcher badge on every launch; failures are only
			// logged.
			try
			{
				MyFirebaseMessagingService.ClearAll(this);
				ShortcutBadger.ApplyCount(this, 0);
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.GetBaseException().Message);
			}

			// Migrates the token: if the preference is empty, a non-empty value from the
			// deprecated setting is copied into it.
			String pushToken = Xamarin.Essentials.Preferences.Get(Bribeto.Shared.App.PREFS_PUSHTOKEN, "");
			if (String.IsNullOrEmpty(pushToken))
			{
				pushToken = Bribeto.Shared.Settings.DeprecatedPushToken;
				if (!String.IsNullOrEmpty(pushToken))
				{
					Xamarin.Essentials.Preferences.Set(Bribeto.Shared.App.PREFS_PUSHTOKEN, pushToken);
				}
			}
			// Example: empty token and online starts the timer; a saved token, or no token while
			// offline, registers at once.
			if (String.IsNullOrEmpty(pushToken) && CrossConnectivity.Current.IsConnected)
			{
				//We only want to wait for a token update when none is saved and network is up.
				deviceTokenTimer = new Timer { Interval = 6000, AutoReset = false };
				// Runs once on a timer thread after 6 s. If the handler has saved a token by then,
				// nothing happens.
				deviceTokenTimer.Elapsed += async (sender, e) =>
					{
						String tkn = Xamarin.Essentials.Preferences.Get(Bribeto.Shared.App.PREFS_PUSHTOKEN, "");
						//Under some circumstances InstanceId.Instance.GetToken() simply never
						//returns a result[observed here].
						//As a workaround, we will reset via code.
						if (String.IsNullOrEmpty(tkn))
						{
							Console.WriteLine("FCM Registration Timeout");
							try
							{
								// A non-empty token is sent as an event, so saving and AppRegister
								// happen in the handler, and this method returns.
								var tknResult = await FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.String>();
								if (!String.IsNullOrEmpty(tknResult.ToString()))
								{
									MessageBus.Current.SendMessage(new PushNotificationRegistrationEvent(tknResult.ToString()));
									return;
								}
							}
							catch (Exception getTokenEx)
							{
								Console.WriteLine(getTokenEx.GetBaseException().Message);
							}
							// Toasts need the UI thread, and this callback runs on a timer thread.
							RunOnUiThread(() =>
							{
								var toaster = new Toaster();
								toaster.Notify("Cloud Messaging","Registration was not successful.", TimeSpan.FromSeconds(5));
							});


							FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext).LogEvent("ftx_DroidFailRegNotif");

                            // Registration still happens, just without a push token.
                            AppRegister();
						}

					};
				// AutoReset is false, so enabling it fires the Elapsed handler a single time.
				deviceTokenTimer.Enabled = true;
			}
			else 
            {
				Console.WriteLine("Calling AppRegister without waiting for new token");
				AppRegister();
			}
		}

        // Every registration path in this activity ends here, whether or not a token was saved.
        void AppRegister()
        {
			//We'll just trigger registration from the platform wait on events,
			//and when token is not present position does not need to be updated.
			App.Instance.InvokeInitialAppReg();
        }

		// Each plugin that may have asked for permissions gets the same result.
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

        // Resumes the latest web view's timers and the view itself; any exception is swallowed so
        // resume continues.
        protected override void OnResume()
        {
            base.OnResume();
			try
			{
                //Resume the WebView
                if (WebViewRenderer.Latest != null)
                {
                    WebViewRenderer.Latest.ResumeTimers();
                    WebViewRenderer.Latest.OnResume();
                }
			}
			catch (Exception)
            {
            }

        }

        // A recreated activity subscribes again in OnCreate, so this one lets go of its
        // subscriptions.
        protected override void OnDestroy()
        {
            // Null-conditional because the subscription exists only once OnCreate has run.
            pushRegistrationSubscription?.Dispose();
            Xamarin.Forms.MessagingCenter.Unsubscribe<Toaster>(this, Toaster.ToastSignalName);
            base.OnDestroy();
        }

        // Reverses OnResume in the opposite order: the view is paused, then its JavaScript timers.
        protected override void OnPause()
        {
            base.OnPause();
            try
            {

                //Pause the WebView
                if (WebViewRenderer.Latest != null)
                {
					WebViewRenderer.Latest.OnPause();
					WebViewRenderer.Latest.PauseTimers();
                }

            }
            catch (Exception)
            {
            }
        }

		// Request code 1 is handled as a Google sign-in result. Every result is also passed to
		// MSAL, and any exception is logged to the console and analytics instead of being thrown.
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			try
			{
				base.OnActivityResult(requestCode, resultCode, data);
				if (requestCode == 1)
				{
					Android.Gms.Auth.Api.SignIn.GoogleSignInResult result =
						Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInResultFromIntent(data);

					GoogleSigninService.Instance.OnAuthCompleted(result);
				}
                //This is needed for MSAL:
                AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
            }
			catch(Exception exc)
			{
				Console.WriteLine("OnActivityResult: {0}", exc.GetBaseException().Message);
                FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext).LogEvent("ftx_OnActivityResult_Exception");
            }
		}

    }
}
