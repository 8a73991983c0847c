using System;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Plugin.Share.Abstractions;
using Xamarin.Essentials;

namespace Bribeto.Shared
{
    /// <summary>
    /// Web view that reports load progress through a status callback and hands links it cannot show
    /// in the page to other apps.
    /// </summary>
    public class WebViewWithStatus : WebView
    {
		#region Fields

        public delegate void StatusFn(string status);

        protected StatusFn _statusFn;
        protected bool _statusDisable;
        protected string _url;
        protected bool _reauth_detected = false;

		#endregion

        #region Static Methods

        public const string ForceGmailOnIosUrl = "googlegmail:///co?to=";

        /// <summary>
        /// Rewrites url in place; callers must run it before any prefix checks, since the rewritten
        /// scheme decides where the link goes.
        /// </summary>
        public static void UrlSpecialCases(ref string url)
        {
            if (url.StartsWith(ForceGmailOnIosUrl, StringComparison.InvariantCultureIgnoreCase) &&
                Device.RuntimePlatform != Device.iOS)
            {
                url = "mailto:" + WebUtility.UrlDecode(
                          url.Substring(ForceGmailOnIosUrl.Length));
            }

            if (Device.RuntimePlatform == Device.iOS &&
                url.StartsWith("https://itunes.apple.com/", StringComparison.InvariantCultureIgnoreCase))
            {
                // This seems to be the only thing that makes iTunes work
                url = "itms-apps:" + url.Substring("https:".Length);
            }
        }

        /// <summary>
        /// Returns true when the link was handed to an app, including when mail, phone or text
        /// launching fails and an error is shown instead; returns false only when the platform
        /// service declines the link.
        /// </summary>
        protected static bool OpenInAppIfInstalled(string url)
        {
            bool allowed = true;
            try
            {
                IXAppInfo xAppInfo = DependencyService.Get<IXAppInfo>();
                if (url.StartsWith("mailto:"))
                {
                    // Docs specify a mailto URI should be treated as a URI to the system email app, not in-app web browser
                    var addrs = new System.Collections.Generic.List<string>();
                    // Everything after "mailto:" up to a query part is taken as one recipient.
                    addrs.Add(Uri.UnescapeDataString(url.Substring("mailto:".Length).Split('?')[0]));
                    TaskUtilities.FireAndForgetSafeAsync(Email.ComposeAsync(new EmailMessage
                    {
                        To = addrs,
                    }), new LinkNotSupportedErrorHandler());
                }
                else if (url.StartsWith("tel:"))
                {
                    // Spaces are stripped so "tel:555 0100" dials "5550100".
                    url = url.Substring("tel:".Length).
                        Replace(" ", "");
                    if (DeviceInfo.DeviceType == DeviceType.Physical)
                    {
                        PhoneDialer.Open(url);
                    }
                    else
                    {
                        // Emulators cannot dial; the exception goes to the catch below, which
                        // shows the error and still returns true.
                        throw new FeatureNotSupportedException();
                    }
                }               
                else if (url.StartsWith("sms:"))
                {
                    url = url.Substring("sms:".Length).
                        Replace(" ", "");
                    TaskUtilities.FireAndForgetSafeAsync(Sms.ComposeAsync(new SmsMessage("", new []{url})),
                        new LinkNotSupportedErrorHandler());
                }
                else if (!xAppInfo.OpenInAppIfInstalled(url))
                {
                    allowed = false;
                }
            }
            catch (Exception ee)
            {
                LinkNotSupportedErrorHandler.ShowError(ee);
            }

            return allowed;
        }

        protected virtual bool CheckAndHandleNonBrowser(string url)
        {
            return CheckAndHandleNonBrowserUrl(url);
        }

        /// <summary>
        /// True means the link was handled outside this view and the web view should not load it.
        /// </summary>
        public static bool CheckAndHandleNonBrowserUrl(string url)
        {
            if (OpenInAppIfInstalled(url))
                return true;

            bool mailto = UrlTargetConfig.Instance.IsMatch(url);
            // A URL matching the target config goes out even when it starts with http; schemes the
            // app shows itself (file, internal, relative, menu, about, data) always stay in.
            if ((!url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) || mailto) &&
                (!url.StartsWith("file:", StringComparison.InvariantCultureIgnoreCase)) &&
                (!url.StartsWith("internal:", StringComparison.InvariantCultureIgnoreCase)) &&
                (!url.StartsWith("/", StringComparison.InvariantCultureIgnoreCase)) &&
                (!url.StartsWith("menu:", StringComparison.InvariantCultureIgnoreCase)) &&
                (!url.StartsWith("about:", StringComparison.InvariantCultureIgnoreCase)) &&
                (!url.StartsWith("data:", StringComparison.InvariantCultureIgnoreCase)))
            {
                try
                {
                    TaskUtilities.FireAndForgetSafeAsync(Browser.OpenAsync(new Uri(url), BrowserLaunchMode.External),
                        null); // don't show an error "nothing can open this URL"
                }
                catch (Exception e)
                {
                    LinkNotSupportedErrorHandler.ShowError(e);
                }

                // Returns true even when creating the Uri threw, so the view still cancels
                // navigation on a malformed link.
                return true;
            }

            return false;
        }

        #endregion

		#region API

        public WebViewWithStatus(StatusFn statusFn)
        {
            _statusFn = statusFn;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            // Wrapped in a lambda so the virtual OnNavigating resolves to the subclass override.
            Navigating += (sender, e) => OnNavigating(sender, e);
            Navigated += OnNavigated;
        }

        #endregion

        #region Event Handlers

        protected void SetStatusSafe(string status)
        {
            // While _statusDisable is set every update shows an empty string, so later page
            // scripts cannot bring the label back.
            if (_statusFn != null)
                _statusFn(_statusDisable ? "" : status);
        }

        protected virtual void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            string url = e.Url;
            // re-authentication of user - used when changing favorites/notifications
            if (url == @"https://club.example/social/reauth/" && !_reauth_detected) {
                _reauth_detected = true;
                //signin again, refresh user_id
                var ssi = new SocialSigninService();
                ssi.SignInAgain().ContinueWith((task) => {
                    // IsCompleted is also true for faulted tasks, so the dashboard reloads even if
                    // sign-in failed. The continuation may run off the UI thread, so the source is
                    // set on the main thread.
                    if (task.IsCompleted) {
                        // reload dashboard with new sessions
                        Device.BeginInvokeOnMainThread(() => this.Source = new UrlWebViewSource { Url = @"https://club.example/dashboard/?in_app" });
                    }
                });
            }

            // The rewrite comes after the reauth check because that check compares the raw URL.
            UrlSpecialCases(ref url);

            // The first URL seen is the page this view was opened for; only that one shows
            // "Loading...".
            if (_url == null)
                _url = url;

            if (CheckAndHandleNonBrowser(url))
            {
                e.Cancel = true;
                _statusDisable = true;
                Source = new HtmlWebViewSource
                {
                    Html = string.Format(
@"<html>
<head>
    <meta name='viewport' content='width=device-width, initial-scale=1, minimum-scale=1, user-scalable=yes'>
    <link href='//fonts.googleapis.com/css?family=Lato:400' rel='stylesheet' type='text/css' />
</head>
<body style='font-size:16px;font-family:""Lato"",sans-serif;'>
[This page was opened in another app.]
</body></html>")
                };

                // If we're a WebView on its own page, pop it now.
                // This happens most often with webcal URLs, which launch another Calendar app
                // and then fail to load in the WebView.
                // However, this also needs to not happen for YouTube: after a video gets played
                // on YouTube, the WebView gets moved to the mini player at the bottom of the app
                if(url.StartsWith("webcal:", StringComparison.InvariantCultureIgnoreCase)) {
                    // Only webcal pops the page; other handed-off links leave the placeholder page
                    // in place.
                    TaskUtilities.FireAndForgetSafeAsync( Navigation.PopAsync() );
                }

                return;
            }

            if (url == _url && url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                SetStatusSafe("Loading...");
            }
        }

        protected virtual void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Result != WebNavigationResult.Success)
            {
                string msg = e.Result.ToString();
                // Other failures show the enum name as the status text.
                if (e.Result == WebNavigationResult.Timeout)
                    msg = "Page not loaded.";

                SetStatusSafe(msg);
                return;
            }
            else
            {
                SetStatusSafe("");
            }

            // One more so any javascript after load won't change status
            _statusDisable = true;

            // The delete-account page ends at a URL containing "clientlogout"; reaching it signs
            // the user out.
            if (e.Url.StartsWith (SettingsEditView.URL_DELETE_USER) &&
                e.Url.Contains("clientlogout") ) {
                // Use async call or signout will fail,
                // as the WebView is already gone from the screen
                TaskUtilities.FireAndForgetSafeAsync(
                    AccountManager.LogoutAsync((success) => {
                        var toaster = new Toaster();
                        toaster.Notify("Delete Account", "You have been signed out.",
                            TimeSpan.FromSeconds(3));
                }));
            }
        }

        #endregion
    }

}
