using System;
using System.Reactive.Linq;
using Bribeto.Shared.Events;
using ReactiveUI;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// Page showing one web address in a web view, with a status label over it while it loads.
    /// </summary>
    public class WebViewPage : BaseView
    {
        protected WebView _webView;
        protected LayoutWithStatus _layout;

        public WebViewPage(string url, string title = null)
        {
            Title = title;
            _webView = CreateWebView();
            _layout = new LayoutWithStatus(0.5);
            _layout.AddFullView(_webView);
            _layout.CompleteSetup();
            Content = _layout;
            _webView.Source = url;
        }

        protected virtual WebView CreateWebView() => new WebViewWithStatus(SetStatus);

        /// <summary>
        /// Status updates that come before the layout exists are dropped.
        /// </summary>
        protected void SetStatus(string status)
        {
            _layout?.SetStatus(status);
        }
    }

    /// <summary>
    /// Reloads a message page that shows the app's own messages when a push notification arrives
    /// while it is on screen.
    /// </summary>
    public class MessageWebViewDelegate
    {
        protected NestedWebView _webView;
        protected IDisposable _pushSubscription;

        public static bool IsMatch(string url)
        {
            return url.StartsWith("https://app.example/m", StringComparison.InvariantCultureIgnoreCase) ||
                url.StartsWith("https://school-app.example/m/", StringComparison.InvariantCultureIgnoreCase);
        }

        public MessageWebViewDelegate(NestedWebView webView)
        {
            _webView = webView;
        }

        public void OnAppearing()
        {
            _pushSubscription = MessageBus.Current.Listen<PushEvent>()
                .Subscribe(e => Device.BeginInvokeOnMainThread(() => _webView.Reload()));
        }

        public void OnDisappearing()
        {
            _pushSubscription?.Dispose();
            _pushSubscription = null;
        }
    }
}
