/*
 * Two WebViewPage variants differ only in which WebView their CreateWebView override builds, each
 * given the base page's SetStatus callback. The modal variant also adds refresh, back, forward and
 * Done toolbar items whose handlers act on the base page's _webView field, so that field must be
 * set before any click.
 */
using Xamarin.Forms;

namespace Bribeto.Shared 
{ 

    public class NestingWebViewPage : WebViewPage 
    { 
        public NestingWebViewPage(string url, string title = null) : base(url, title) 
        { 
        } 

        protected override WebView CreateWebView() => new NestedWebView(SetStatus); 
    }
 
    public class WebViewModalPage : WebViewPage
    { 
        protected override WebView CreateWebView() => new WebViewWithStatus(SetStatus); 

        public WebViewModalPage(string url, string title = null) : base(url, title)
        {
            var refreshItem = new ToolbarItem
            {
                IconImageSource = "refresh.png",
                Text = "Refresh",
                Priority = 0
            };
            ToolbarItems.Add(refreshItem);

            var backItem = new ToolbarItem
            {
                IconImageSource = "web_back.png",
                Text = "Back",
                Priority = 0
            };
            ToolbarItems.Add(backItem);

            var fwdItem = new ToolbarItem
            {
                IconImageSource = "web_fwd.png",
                Text = "Forward",
                Priority = 0
            };
            ToolbarItems.Add(fwdItem);

            var closeItem = new ToolbarItem
            {                
                Text = "Done",
                Priority = 0
            };

            // Done gets an icon only on Android.
            if (Device.RuntimePlatform == Device.Android)
            {
                closeItem.IconImageSource = "close.png";
            }
            ToolbarItems.Add(closeItem);

            backItem.Clicked += (sender, e) =>
            {
                // With no history the click does nothing, so back on the first page is a no-op.
                if (_webView.CanGoBack)
                {
                    _webView.GoBack();
                }
            };

            fwdItem.Clicked += (sender, e) =>
            {
                // Same guard as back, so forward at the newest page does nothing.
                if (_webView.CanGoForward)
                {
                    _webView.GoForward();
                }
            };

            refreshItem.Clicked += (sender, e) =>
            {
                // An exception from Reload is caught and its base message written to the console,
                // so it does not propagate out of the click handler.
                try
                {
                    _webView.Reload();
                }
                catch (System.Exception ex)  // https://bugzilla.xamarin.com/show_bug.cgi?id=48120
                {
                    System.Console.WriteLine(ex.GetBaseException().Message);
                }
            };

            closeItem.Clicked += (sender, e) =>
            {
                // The returned task is not awaited, so the handler returns before the modal page
                // is removed.
                Navigation.PopModalAsync();
            };
        } 
    }
}
