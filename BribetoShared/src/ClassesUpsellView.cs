/*
 * Shows a fixed HTML notice that a feature is not enabled, in a WebView that fills the page inside
 * a 20-unit margin. The constructor reads TheHtml once into the HTML source, so a subclass that
 * overrides TheHtml decides what is shown.
 */
using System;
using Xamarin.Forms;

namespace Bribeto.Shared
{
	public class ClassesUpsellView : HtmlTextView
	{
        public override string TheHtml
        {
            get
            {
                // {0} becomes "Schools" in both the heading and the first paragraph, and {1} is
                // the theme color hex applied to the body text.
                return String.Format("<html>\n<head>\n    <meta name='viewport' content='width=device-width, initial-scale=1, minimum-scale=1, user-scalable=yes'>\n    <link href='//fonts.googleapis.com/css?family=Lato:400' rel='stylesheet' type='text/css' />\n</head>\n<body style='font-size:20px;font-family:\"Lato\",sans-serif;color:{1};'>\n<h1>{0}</h1>\n<p>The {0} feature has not been enabled in your app.\n<p>With this feature, students and parents can receive notifications from their teachers, \nand access calendars and other online resources for all their classes in one place.\nIt works with a teacher's existing website and social media.\n<p>Let your school know if you'd like to see this feature in the app!\n</body></html>", "Schools", Config.COLOR_THEME_HEX);
            }
        }

        public ClassesUpsellView ()
		{
			Title = App.Xlate ("Schools");
            _htmlSource = new HtmlWebViewSource();
            _htmlSource.Html = TheHtml;

            _webView = new WebView()
            {
                Source = _htmlSource,
                BindingContext = this,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            Content = _webView;
        }
	}
}
