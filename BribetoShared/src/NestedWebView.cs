using System;
using System.IO;
using Xamarin.Forms;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Essentials;

namespace Bribeto.Shared
{
    /// <summary>
    /// Web view that opens each real link after the first page on a new page instead of loading it
    /// in place.
    /// </summary>
    public class NestedWebView : WebViewWithStatus
    {
		#region Fields

        protected string _first_url;
        protected string _last_url;
        protected bool _navigated;

		#endregion

		#region API

        public NestedWebView(StatusFn statusFn) : base(statusFn)
        {
        }

        #endregion

        #region Event Handlers

        protected override void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            string url = e.Url;
            // Don't reload an iframe
            if (url.StartsWith("https://www.facebook.com/plugins/") || url.StartsWith("https://platform.twitter.com/")) {
                return;
            }

            if (_first_url == null)
                _first_url = url;

            // A repeat of the last URL, or a return to the first one once a page is set, is
            // cancelled so the view does not reload itself.
            if (url == _last_url ||
                (_url != null && url == _first_url))
            {
                if (!url.StartsWith("https://www.facebook.com/") && !url.StartsWith("https://l.facebook.com/") && !url.StartsWith("https://twitter.com/")) {
                    // Clearing _last_url lets the same link be tapped again after one duplicate is
                    // dropped.
                    if (url != _first_url) _last_url = null;
                    e.Cancel = true;
                    _statusDisable = true;
                    return;
                }
            }

            _last_url = url;

            UrlSpecialCases(ref url);

            // When the start page is local HTML, the first different URL counts as the real page.
            if (!_navigated && _first_url != null && 
                _first_url != url &&
                _first_url.StartsWith("file:///"))
            {
                // We've navigated to the "real" page the first time the first
                // time finished loading the initial HTML text
                _navigated = true;
            }

            if (!_navigated)
                _url = url;

            // about:blank resets the state, so the next load is treated as a new first page again.
            if (url == "about:blank" && _navigated)
                _navigated = false;
            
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
    [This link was opened in another app.]
    </body></html>")
                };

                // If we're a WebView on its own page, pop it now.
                // This happens most often with webcal URLs, which launch another Calendar app
                // and then fail to load in the WebView.
                // However, this also needs to not happen for YouTube: after a video gets played
                // on YouTube, the WebView gets moved to the mini player at the bottom of the app
                if(url.StartsWith("webcal:", StringComparison.InvariantCultureIgnoreCase)) {
                    TaskUtilities.FireAndForgetSafeAsync( Navigation.PopAsync() );
                }

                return;
            }

            // After the first page has loaded, club links open on a new WebViewPage and other http
            // links open in the browser.
            if (_navigated && url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                e.Cancel = true;
                _statusDisable = true;

                if (url.StartsWith("https://club.example/", StringComparison.InvariantCultureIgnoreCase))
                {
                    string file = null;
                    try
                    {
                        var path = new Uri(url).LocalPath;
                        // file stays null if the URL cannot be parsed; the page is still pushed.
                        file = Path.GetFileName(path);
                    }
                    catch (Exception)
                    {
                    }

                    Navigation.PushAsync(new WebViewPage(url, file));
                    return;
                }

                Browser.OpenAsync(url);
            }
        }

        protected override void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Set before the base handler so links fired during loading already open on new pages.
            _navigated = true;
            base.OnNavigated(sender, e);
        }

        #endregion
    }
}
