/*
 * Shows a fixed HTML notice in a web view saying that a feature is not enabled, with a translated
 * page title and text coloured with the theme's hex colour.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
	public class HomeworkUpsellView : HtmlTextView
	{
		public override string TheHtml
		{
			get
			{
				// In the format string, {0} is filled in twice with the literal feature name and
				// {1} with the theme colour in the body style, so any other literal brace added to
				// this markup must be doubled.
				return string.Format(
@"<html>
<head>
    <meta name='viewport' content='width=device-width, initial-scale=1, minimum-scale=1, user-scalable=yes'>
    <link href='//fonts.googleapis.com/css?family=Lato:400' rel='stylesheet' type='text/css' />
</head>
<body style='font-size:20px;font-family:""Lato"",sans-serif;color:{1};'>
<h1>{0}</h1>
<p>The {0} feature has not been enabled in your app.
<p>With this feature, students could keep track of their assignment deadlines, and with daily reminder notifications,
get their homework done on time!
<p>Let your school know if you'd like to see this feature in the app!
</body></html>", "Assignments", Config.COLOR_THEME_HEX);
			}
		}

		public HomeworkUpsellView() 
			: base()
		{
			Title = App.Xlate("Assignments");

			// TheHtml is read only once here, so the page shows what the property returned at
			// construction time.
			_htmlSource = new HtmlWebViewSource();
			_htmlSource.Html = TheHtml;

			_webView = new WebView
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
