/*
 * Builds the detail page for one ActivityModel. The toolbar gets a map button and a share button,
 * and a web view shows the event as generated HTML. Both click handlers capture the model and read
 * its fields only when clicked. The HTML is built once, in the constructor. The base class only
 * sets the page icon.
 */
using System;
using System.Linq;
using Bribeto.SharedResources;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// Sets only the calendar icon, so subclasses inherit it.
    /// </summary>
    public class ActivityDetailsViewBase : BaseView
    {
        public ActivityDetailsViewBase()
        {
            IconImageSource = "calendar.png";
        }
    }
    public class ActivityDetailsView : ActivityDetailsViewBase
    {
        public ActivityDetailsView(ActivityModel item) : base()
        {
            // Priority 0 orders the map button ahead of the share button, which has priority 1.
            var toolMap = new ToolbarItem
            {
                IconImageSource = "map_toolbar.png",
                Text = "Map",
                Priority = 0,
            };
            // The accessible name and help text give screen readers a description beyond the icon.
            AutomationProperties.SetIsInAccessibleTree(toolMap, true);
            AutomationProperties.SetName(toolMap, "Open in Maps");
            AutomationProperties.SetHelpText(toolMap, "Search Maps for this location.");
            ToolbarItems.Add(toolMap);
            toolMap.Clicked += async (sender, args) =>
            {
                try
                {
                    // A null or empty location stops here with an alert, so no maps query is built
                    // from empty text.
                    if (String.IsNullOrEmpty(item.Location))
                    {
                        await DisplayAlert("Map", "No location has been specified for this event.", AppResources.OK);
                        return;
                    }
                    // The user must confirm, with the location shown in the prompt. Cancel returns
                    // false and skips opening maps.
                    if (await DisplayAlert("Map", "Search Maps for this location? The result may be incorrect!\n\n" + item.Location, AppResources.OK, AppResources.Cancel))
                    {
                        string url = null;
                        // iOS uses the Apple Maps address query and every other platform uses the
                        // Google Maps search. In both, the location is URL-encoded, e.g. "12 Main
                        // St" becomes "12+Main+St".
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            url = String.Format("http://maps.apple.com/?address={0}", System.Net.WebUtility.UrlEncode(item.Location));
                        }
                        else
                        {
                            url = String.Format("https://maps.google.com/maps?q={0}", System.Net.WebUtility.UrlEncode(item.Location));
                        }
                        var uri = new Uri(url);
                        Console.WriteLine(uri);
                        // External launch mode hands the URI to the system browser or maps app
                        // instead of an in-app browser.
                        await Xamarin.Essentials.Browser.OpenAsync(uri, Xamarin.Essentials.BrowserLaunchMode.External);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as an invalid URI or a failed launch, is logged and
                    // reported with a generic alert.
                    Console.WriteLine(ex.GetBaseException().Message);
                    await DisplayAlert("Map", "Sorry, we weren't able to open the appropriate app.", AppResources.OK);
                }
            };

            var toolShare = new ToolbarItem
            {
                IconImageSource = "share.png",
                Text = "Share",
                Priority = 1,
            };
            AutomationProperties.SetIsInAccessibleTree(toolShare, true);
            AutomationProperties.SetName(toolShare, "Share this event");
            AutomationProperties.SetHelpText(toolShare, "Share on social media or with other apps.");
            ToolbarItems.Add(toolShare);
            toolShare.Clicked += (sender, args) =>
            {
                try
                {
                    var appInfo = DependencyService.Get<IXAppInfo>();
                    // The share link carries the event Sid and an os query of iOS, Android, or
                    // empty for other platforms.
                    var sharelink = string.Format("{0}pub/event/{1}/share/?os={2}", "https://app.example/", item.Sid, Device.RuntimePlatform == Device.iOS ? "iOS" : (Device.RuntimePlatform == Device.Android ? "Android" : ""));
                    var desc = item.DescriptionPlainText;
                    var name = item.Name;
                    // If the description is longer than the name and begins with it, the name line
                    // is blanked so the title is not repeated. E.g. name "Swim Meet" with
                    // description "Swim Meet at the pool" drops the name. A null description or
                    // name throws here and is caught below.
                    if (desc.Length > name.Length && desc.Substring(0, name.Length) == name)
                    {
                        name = "";
                    }
                    // The placeholders are out of order, so the text reads: date, start time,
                    // name, facility, optional location line, description, then the shared-from
                    // line.
                    var sharetext = String.Format("{0}\n{5}\n{1}\n{6}\n{3}\n{2}\n\n(Shared from the {4} app.)\n", item.DateHeader, name, desc, (String.IsNullOrEmpty(item.Location) ? "" : String.Format("Location: {0}", item.Location)), "Riverside Otters", item.StartTimeLocalAmPm, item.FacilityName);
                    // The title falls back to empty when the name is null. The empty excluded list
                    // removes no share targets.
                    Plugin.Share.CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage { Text = sharetext, Title = item.Name ?? "", Url = sharelink }, new Plugin.Share.Abstractions.ShareOptions() { ExcludedUIActivityTypes = new Plugin.Share.Abstractions.ShareUIActivityType[] { } });
                }
                catch (Exception ex)
                {
                    // The alert is not awaited because this handler is synchronous. The exception
                    // message is shown to the user.
                    DisplayAlert("Share", "Unable to share (" + ex.Message + ")", "OK");
                }
            };

            // The status callback ignores whatever the web view reports.
            var web = new NestedWebView((string status) =>
            {
            });
            var layout = new LayoutWithStatus(0.5);
            // Proportional bounds (0,1,1,1) make the web view span the full width and height of
            // the layout.
            AbsoluteLayout.SetLayoutBounds(web, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(web, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.SizeProportional);
            layout.Children.Add(web);
            // CompleteSetup is called only after the web view has been added as a child, and the
            // layout becomes the page content afterwards.
            layout.CompleteSetup();
            Content = layout;
            // Text fields are HTML-encoded, and a missing start time shows as All Day. The name
            // heading takes the theme color hex. Description is inserted unencoded, so it renders
            // as markup.
            web.Source = new HtmlWebViewSource
            {
                Html = string.Format("<html>\n<head>\n    <meta name='viewport' content='width=device-width, initial-scale=1, minimum-scale=1, user-scalable=yes'>\n    <link href='//fonts.googleapis.com/css?family=Lato:400' rel='stylesheet' type='text/css' />\n</head>\n<body style='font-size:20px;font-family:\"Lato\",sans-serif;'>\n<h3>{1}</h3>\n<h3>{0}</h3>\n<h3 style=\"color:{5};\">{2}</h3>\n<h5>{6}</h5>\n{4}\n<hr/>\n{3}\n</body></html>", String.IsNullOrEmpty(item.StartTimeLocalAmPm) ? "All Day" : System.Net.WebUtility.HtmlEncode(item.StartTimeLocalAmPm), System.Net.WebUtility.HtmlEncode(item.DateHeader), System.Net.WebUtility.HtmlEncode(item.Name), item.Description, String.IsNullOrEmpty(item.Location) ? "" : string.Format("<h5>Location: {0}</h5>", System.Net.WebUtility.HtmlEncode(item.Location)), Config.COLOR_THEME_HEX, System.Net.WebUtility.HtmlEncode(item.FacilityName))
            };
            // The status is cleared only after the HTML source has been assigned.
            layout.SetStatus("");
        }
    }
}
