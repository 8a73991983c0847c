/*
 * Android application class that, at process start, starts Firebase, turns on analytics and crash
 * reporting, tags the user with the app UUID, logs a launch event and sends any pending crash
 * reports. If that setup throws a Java exception, the error is written to the console and startup
 * goes on. It then registers itself for activity lifecycle callbacks, so the current-activity
 * plugin follows whichever activity was last created, started or resumed. Finally it schedules a
 * persisted periodic task that runs BackgroundService.
 */
using System;

using Android.App;
using Android.Gms.Gcm;
using Android.OS;

using Firebase;
using Firebase.Analytics;
using Firebase.Crashlytics;
using AllaNorX.Resources.Droid;

[assembly: UsesPermission(Android.Manifest.Permission.ReceiveBootCompleted)]

namespace AllaNor.Droid
{
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Constructor that the Xamarin runtime uses to wrap the existing Java application object.
        /// </summary>
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transer)
            : base(handle, transer)
        {
        }
    
        public override void OnCreate()
        {
            base.OnCreate();

            try
            {
                // Must run before the analytics and Crashlytics calls below, which rely on the
                // default Firebase app.
                FirebaseApp.InitializeApp(this);
                bool analytics_collection_enabled = true;
                FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext);
                firebaseAnalytics.SetAnalyticsCollectionEnabled(analytics_collection_enabled);
                // One flag drives both analytics and crash collection.
                FirebaseCrashlytics.Instance.SetCrashlyticsCollectionEnabled(analytics_collection_enabled);
                firebaseAnalytics.SetUserId(Bribeto.Shared.AccountManager.GetAppUuid());
                firebaseAnalytics.LogEvent("ftx_launch", null);
                FirebaseCrashlytics.Instance.SendUnsentReports();
            }
            catch (Java.Lang.Exception ex)
            {
                // Only Java exceptions are caught, so callback registration and fetch scheduling
                // still happen after a Firebase failure.
                System.Console.WriteLine("Firebase Init: " + ex.GetBaseException().Message);
            }
            // From here on, activity events keep the plugin's current activity up to date.
            RegisterActivityLifecycleCallbacks(this);

            // The background fetch: BackgroundService calls App.PerformFetch() every
            // BACKGROUND_FETCH_INTERVAL seconds, also after a reboot.
            GcmNetworkManager.GetInstance(this).Schedule(new PeriodicTask.Builder()
                .SetService(Java.Lang.Class.FromType(typeof(BackgroundService)))
                .SetTag("PerformFetch")
                .SetPeriod(Bribeto.Shared.Config.BACKGROUND_FETCH_INTERVAL)
                .SetPersisted(true)
                .SetUpdateCurrent(true)
                .Build());
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Pairs with the registration in OnCreate.
            UnregisterActivityLifecycleCallbacks(this);
        }
    
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Created, started and resumed all set the same property, so the most recent of these
            // events decides the current activity.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        /// <summary>
        /// The paused, stopped and destroyed callbacks leave the tracked activity unchanged.
        /// </summary>
        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }

    }
}
