/*
 * Android renderer for NestedWebView. It configures the native WebView (zoom, wide viewport, no
 * form saving, a single window, and a user-agent suffix with the app version code) and keeps a
 * static reference to the latest one. Below API level 25 it installs a client that shows a dialog
 * on SSL errors and logs analytics events. A shared listener switches the window's soft-input mode
 * between resize and pan as web views attach and detach.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Bribeto.Shared;
using Bribeto.Droid;
using Android.App;
using Firebase.Analytics;

[assembly: ExportRendererAttribute(typeof(global::Bribeto.Shared.NestedWebView), typeof(global::Bribeto.Droid.WebViewRenderer))]

namespace Bribeto.Droid
{
    /// <summary>
    /// Used only on API levels below 25; see GetWebViewClient.
    /// </summary>
    public class CustomWebViewClient : FormsWebViewClient
    {
        public CustomWebViewClient(WebViewRenderer renderer) : base(renderer)
        {
        }

        /// <summary>
        /// JNI constructor, needed when the Java side recreates the managed peer.
        /// </summary>
        protected CustomWebViewClient(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }


        /// <summary>
        /// The base handler is not called. Either button cancels the load, and the two buttons
        /// differ only in the analytics event they log.
        /// </summary>
        public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(view.Context);
            alert.SetTitle("Website Security Alert");
            alert.SetMessage("The identity of this webpage cannot be verified.\nIt may just be that the website is not compatible with older Android devices.");
            alert.SetPositiveButton("Cancel", (senderAlert, args) =>
            {
                handler.Cancel();
                FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).LogEvent ("ftx_DroidWebViewSslErrorCancel", null);
            });
            alert.SetNegativeButton("Close", (senderAlert, args) =>
            {
                handler.Cancel();
                FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).LogEvent ("ftx_DroidWebViewSslErrorProceed", null);
            });

            Dialog dialog = alert.Create();
            dialog.Show();
            // Logged as soon as the dialog appears, before the user chooses.
            FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext).LogEvent ("ftx_DroidWebViewSslError", null);
        }
    }


    public class WebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        /// <summary>
        /// Set when a renderer configures its control and cleared in Dispose. It holds one WebView
        /// at a time, the last one configured.
        /// </summary>
        public static Android.Webkit.WebView Latest;

        public WebViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Latest = null;
        }
        protected override WebViewClient GetWebViewClient()
        {
            int OS_VERSION = (int)Android.OS.Build.VERSION.SdkInt;
            // API level 25 (Android 7.1) and newer keep the stock Forms client.
            if (OS_VERSION >= 25) { return base.GetWebViewClient(); }

            return new CustomWebViewClient(this);
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Any exception during setup is logged and swallowed; if it occurs before the last
                // step, Latest is not updated.
                try
                {
                    Control.Settings.SetSupportMultipleWindows(false);
                    Control.Settings.SaveFormData = false;
                    Control.Settings.LoadWithOverviewMode = true; // lets mobile dialog profit from desktop-style layout, and also shrinks text
                    Control.Settings.SetSupportZoom(true);
                    Control.Settings.BuiltInZoomControls = true;
                    Control.Settings.DisplayZoomControls = false; // iOS compatibility
                    Control.Settings.UseWideViewPort = true; // restore shrunk dialog to original size 
                    var appInfo = DependencyService.Get<IXAppInfo>();
                    // Appends " Bribeto/" and the version code to the existing user agent, e.g. "
                    // Bribeto/42".
                    Control.Settings.UserAgentString += string.Format(" Bribeto/{0}", appInfo.GetVersionCode());
                    // One singleton listener is shared by every configured web view.
                    Control.AddOnAttachStateChangeListener(SoftInputModeTracker.Instance);
                    Latest = Control;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.GetBaseException().Message);
                }
            }
        }
    }

    public class SoftInputModeTracker : Java.Lang.Object, Android.Views.View.IOnAttachStateChangeListener
    {
        /// <summary>
        /// The listener is stateless, so one shared instance serves all views.
        /// </summary>
        public static readonly SoftInputModeTracker Instance = new SoftInputModeTracker();

        /// <summary>
        /// The view's Context must be an Activity, or the cast throws. AdjustResize shrinks the
        /// window for the keyboard so inputs in the page stay visible.
        /// </summary>
        public void OnViewAttachedToWindow(Android.Views.View attachedView)
        {
            ((Activity)attachedView.Context).Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
        }

        /// <summary>
        /// Restores AdjustPan on detach. The change applies to the whole activity window, not just
        /// this view.
        /// </summary>
        public void OnViewDetachedFromWindow(Android.Views.View detachedView)
        {
            ((Activity)detachedView.Context).Window.SetSoftInputMode(Android.Views.SoftInput.AdjustPan);
        }
    }
}
