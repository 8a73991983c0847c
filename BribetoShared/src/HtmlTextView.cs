/*
 * Web view base that displays HTML from the TheHtml property. When the binding context changes,
 * the context is passed to the current source. Any property change on that source then replaces
 * the source with a fresh HtmlWebViewSource built from TheHtml.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class HtmlTextView : BaseView
    {
        protected WebView _webView;
        protected HtmlWebViewSource _htmlSource;
        /// <summary>
        /// Subclasses override this to supply the markup; the base returns "?".
        /// </summary>
        public virtual string TheHtml { get { return "?"; } }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _webView.Source.BindingContext = BindingContext;
            _webView.Source.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
            {
                _webView.Source = new HtmlWebViewSource
                {
                    BindingContext = BindingContext,
                    Html = TheHtml
                };
            };
        }
    }
}
