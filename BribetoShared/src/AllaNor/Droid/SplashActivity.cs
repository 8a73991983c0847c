/*
 * Launches the app and runs background fetches through Google Play Services' GCM network manager.
 * The splash activity is the launcher entry point: it registers a process-wide handler that marks
 * unobserved task exceptions as observed and logs them, then starts MainActivity. The service runs
 * the shared fetch synchronously each time the scheduler fires a task. It logs and reports
 * failures, then still returns success. The binder class only holds a service reference and hands
 * it back.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Gms.Gcm;
using Microsoft.AppCenter.Crashes;

namespace AllaNor.Droid
{
    [Activity(Theme = "@style/MySplash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
            {
                // You *must* call Observe to prevent your application from terminating when the Finalizer thread
                // processes the exception
                eventArgs.SetObserved();

                Console.WriteLine("Main: Observed {0}", eventArgs.ToString());
            };

            base.OnCreate(bundle);
            // NoHistory on this activity keeps the splash screen off the back stack once
            // MainActivity is started.
            StartActivity(typeof(MainActivity));
        }
    }

    [Service(Exported = true, Permission = "com.google.android.gms.permission.BIND_NETWORK_TASK_SERVICE")]
    [IntentFilter(new[] { "com.google.android.gms.gcm.ACTION_TASK_READY" })]
    public class BackgroundService : GcmTaskService
    {
        IBinder binder;

        public override IBinder OnBind(Intent intent)
        {
            // The base binder is kept in the field and returned unchanged.
            binder = base.OnBind(intent);
            return binder;
        }

        public override int OnRunTask(TaskParams @params)
        {
            try
            {
                Console.WriteLine("PerformFetch starting");

                // Wait blocks the scheduler's worker thread until the fetch ends. Because the
                // continuation only logs a faulted fetch, waiting on it does not rethrow. The
                // catch therefore sees exceptions thrown synchronously by PerformFetch or by the
                // continuation itself.
                Bribeto.Shared.App.PerformFetch().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        Console.WriteLine("PerformFetch: {0}", task.Exception.GetBaseException());
                    }
                }).Wait();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                Crashes.TrackError(exception);
            }

            // Success is returned even after a failure, so no reschedule is requested.
            return GcmNetworkManager.ResultSuccess;
        }
    }

    public class BackgroundServiceBinder : Binder
    {
        BackgroundService service;

        public BackgroundServiceBinder(BackgroundService service)
        {
            // Stored so GetBackgroundService returns this same instance.
            this.service = service;
        }

        public BackgroundService GetBackgroundService()
        {
            return service;
        }
    }
}
