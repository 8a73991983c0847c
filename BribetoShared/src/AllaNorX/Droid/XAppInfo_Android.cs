/*
 * Implements IXAppInfo for Android and registers it as a Xamarin.Forms dependency. It reports the
 * package version and opens the calendar app at a given instant. It sends Google Classroom links
 * to the Classroom app, opens PDF links in an outside viewer, and logs Firebase events with a
 * fixed name prefix. PDFs are cached in a PDF_Download folder under the app's external files
 * directory, named from the URL, so opening the same URL again skips the download. A download runs
 * in the background and moves back to the main thread to save the file and start the viewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Webkit;
using Bribeto.Shared;
using Plugin.CurrentActivity;
using AndroidX.Core.Content;
using Plugin.Connectivity;

[assembly: Xamarin.Forms.Dependency(typeof(AllaNorX.Droid.XAppInfo_Android))]
namespace AllaNorX.Droid
{
    public class XAppInfo_Android : Java.Lang.Object,IXAppInfo
    {
        /// <summary>
        /// Loaded on the first read of PackageInfo and then shared by every instance, since it is
        /// static.
        /// </summary>
        static PackageInfo _packageInfo;
        protected static PackageInfo PackageInfo
        {
            get
            {
                // The app context is fetched on every read, even when the cached package info is
                // returned.
                var context = CrossCurrentActivity.Current.AppContext;
                if (_packageInfo == null)
                {
                    _packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                }
                return _packageInfo;
            }
        }

        public XAppInfo_Android()
        {

        }

        public string GetVersionName()
        {
            return PackageInfo.VersionName;
        }

        public int GetVersionCode()
        {                                             
          
            #pragma warning disable XI0001 // Type or member is obsolete
            #pragma warning disable CA1416
            // From API 28 the version code is exposed as the 64-bit LongVersionCode. Casting it to
            // int keeps its low 32 bits, which on older levels is what VersionCode returns.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28) {
                return (int)PackageInfo.LongVersionCode;
            }
            #pragma warning restore XI0001
            #pragma warning restore CA1416
            return PackageInfo.VersionCode;
        }

        public void OpenCalendar(DateTime date)
        {
            // The date's Kind is not checked, so the value is measured as if the date were UTC.
            DateTime epoch = new DateTime(1970, 1, 1);
            // The tick difference gives milliseconds since the Unix epoch. For example, a date one
            // day after the epoch gives 86,400,000.
            TimeSpan t = new TimeSpan(date.Ticks - epoch.Ticks);
            var current_activity = CrossCurrentActivity.Current.Activity;
            if (current_activity != null)
            {                
                // The calendar content URI with /time/<milliseconds> asks the calendar app to show
                // that instant.
                current_activity.StartActivity(new Android.Content.Intent(Intent.ActionView,
                        Android.Net.Uri.Parse(string.Format("content://com.android.calendar/time/{0}", (long)t.TotalMilliseconds))));

            }
            else
            {
                // With no current activity there is nothing to start the intent from, so a
                // five-second notice is shown instead.
                Toaster t2 = new Toaster();
                t2.Notify("Calendar App", "Unable to open calendar app. (CCA)",TimeSpan.FromSeconds(5));
            }
        }

        protected string GetLocalFilename(Context context, string fileName)
        {
            // Passing an empty type to GetExternalFilesDir gives the app's root external files
            // directory, and the folder is created on first use. For example, "0012ABCD_a.pdf"
            // becomes …/PDF_Download/0012ABCD_a.pdf.
            var folderPath = Path.Combine(context.GetExternalFilesDir("").Path, "PDF_Download");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return Path.Combine(folderPath, fileName);
        }

        protected async System.Threading.Tasks.Task SaveFileToDisk(Context context, System.IO.Stream pdfStream, string filePath)
        {            
            // The whole download is buffered in memory and then written in one call, which
            // replaces any file already at that path.
            using (var memoryStream = new System.IO.MemoryStream())
            {
                await pdfStream.CopyToAsync(memoryStream);
                System.IO.File.WriteAllBytes(filePath, memoryStream.ToArray());
            }
        }

        protected bool StartPdfViewer(Context context, string localPath)
        {
            try
            {
                var intent = new Intent(Intent.ActionView);
                var uri = Android.Net.Uri.Parse("file://" + localPath);
#pragma warning disable XI0001 // Type or member is obsolete
#pragma warning disable CA1416
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 24) {
                    var file = new Java.IO.File(localPath);
                    uri = FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".fileprovider", file);
                }
#pragma warning restore XI0001
#pragma warning restore CA1416
                intent.SetDataAndType(uri, "application/pdf");
                // GrantReadUriPermission lets the viewer read the content URI. NewTask is required
                // because the context passed in may be the application context rather than an
                // activity.
                intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.ClearWhenTaskReset | ActivityFlags.ClearTop
                    | ActivityFlags.NewTask | ActivityFlags.NoHistory);
                context.StartActivity(intent);
            }
            catch (ActivityNotFoundException e)
            {
                System.Console.WriteLine(e.GetBaseException().Message);
                Toaster t = new Toaster();
                // When no viewer is installed, a notice is shown but the method still reaches
                // return true. Any other failure returns false.
                t.Notify("PDF Document", "Please install a PDF viewer app.", TimeSpan.FromSeconds(5));
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.GetBaseException().Message);
                Toaster t = new Toaster();
                t.Notify("PDF Document", "Unable to open PDF Viewer.", TimeSpan.FromSeconds(5));
                return false;
            }
            return true;
        }

        public bool OpenInAppIfInstalled(string web_url)
        {
            var context = CrossCurrentActivity.Current.AppContext;

            // The pattern is anchored at the start and accepts http or https, so only links on the
            // Classroom host reach the package check.
            string pattern_gcr = "^https?://classroom.google.com";            
            if (Regex.Match(web_url, pattern_gcr).Success)
            {
                Intent intent = context.PackageManager.GetLaunchIntentForPackage("com.google.android.apps.classroom");
                // A null launch intent means the Classroom app is not installed. In that case
                // control falls through to the PDF test.
                if (intent != null)
                {
                    context.StartActivity(intent);
                    return true;
                }
            }
            // The test is case-insensitive on the end of the whole URL, so a URL with a query
            // string after ".pdf" is not treated as a PDF.
            if (web_url.ToLower().EndsWith(".pdf"))
            {

                try
                {
                    // The name is the URL's string hash as eight uppercase hex digits, an
                    // underscore, and the last path segment. For example, hash 0x0012ABCD and
                    // "…/docs/a.pdf" give "0012ABCD_a.pdf", and a negative hash prints as its
                    // 32-bit two's-complement form.
                    var filename = string.Format("{0:X8}_{1}", web_url.GetHashCode(), Path.GetFileName(web_url));
                    var localPath = GetLocalFilename(context, filename);
                    if (File.Exists(localPath))
                    {// already exists locally; view directly.
                        System.Console.WriteLine("PDF EXISTS: " + localPath);
                        return StartPdfViewer(context, localPath);
                    }
                    else
                    {
                        System.Console.WriteLine("PDF downloading: " + localPath);
						// Download the PDF in the background, and open if valid
						var toast = Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext, "PDF Document: Downloading...", ToastLength.Long);
                        toast.Show();

                        var httpClient = new HttpClient();
                        // ContinueWith runs whether the request succeeded, faulted or was
                        // canceled, which is why the body checks IsCompletedSuccessfully.
                        httpClient.GetStreamAsync(web_url).ContinueWith((pdfStream) =>
                        {
                            // The toasts and the viewer launch are moved to the main thread,
                            // because the continuation runs on a background thread.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread( async () =>
                            {
                                try
                                {
                                    if (pdfStream.IsCompletedSuccessfully)
                                    {
                                        toast.Cancel();
                                        toast = Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext, "PDF Document: Saving...", ToastLength.Short);
                                        toast.Show();
                                        var data = pdfStream.Result;                                        
                                        await SaveFileToDisk(context, data, localPath);
                                        StartPdfViewer(context, localPath);
                                    }
                                    else
                                    {
                                        // A canceled request has no exception, so the message is
                                        // null and the toast shows empty parentheses.
                                        var e = pdfStream?.Exception?.GetBaseException()?.Message;                                        
                                        System.Console.WriteLine("PDF download: " + e);
                                        toast.Cancel();
                                        toast = Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext, "PDF Document: Download failed (" + e + ")", ToastLength.Long);
                                        toast.Show();
                                    }

                                }                                
                                catch (Exception e)
                                {
                                    // Save or open errors here only go to the console and a
                                    // Firebase event, and no notice is shown to the user.
                                    System.Console.WriteLine("PDF Save/Open: {0}", e.GetBaseException().Message);
                                    Firebase.Analytics.FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).
                                        LogEvent("ftx_PDF_SaveOpen_Exception", null);
                                }
                            });
                        });
                       
                        // Returns as soon as the download starts. Later success or failure is
                        // reported only through toasts.
                        return true;
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.GetBaseException().Message);
                    Toaster t = new Toaster();
                    t.Notify("PDF Document", "Unable to open PDF.", TimeSpan.FromSeconds(5));
                    return false;
                }
            }
            // False means the URL was neither a Classroom link with the app installed nor a PDF.
            return false;
        }

        public void TrackEvent(string eventName)
        {
            // Passing null parameters logs the event with an empty bundle.
            TrackEvent(eventName, null);            
		}

		public void TrackEvent(string eventName, IDictionary<string, string> parameters)
        {
            Android.OS.Bundle bundle = new Android.OS.Bundle();
            if (parameters != null)
            {
                foreach (var kvp in parameters)
                {
                    bundle.PutString(kvp.Key, kvp.Value);
                }
            }
            // Each event name gets the "ftx_" prefix, so TrackEvent("Login") is logged as
            // "ftx_Login", and every parameter becomes a string entry in the bundle.
            Firebase.Analytics.FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).
                LogEvent( "ftx_" + eventName, bundle);            
        }

    }
}
