/*
 * Shows a list of linked items and routes each tap to a page or an action by the item's URL. Each
 * row's text and detail are bound to the HTML-decoded title and subtitle. A tap clears the
 * selection and passes the URL to PageForUrl, which logs the tap, rewrites special URLs and picks
 * a page by prefix or exact match. A returned page is pushed modally or opened on the current
 * stack, depending on the modal flag. A null page means the link was handled elsewhere or needs
 * nothing shown.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Plugin.Share;
using Xamarin.Essentials;

namespace Bribeto.Shared
{
    public class CommandListItem : ICommandListItem
    {
		#region API

        public string Title { get; set; }
        /// <summary>
        /// HtmlDecode turns entities such as &amp;amp; back into their characters, so rows bound to
        /// the Fixed properties show plain text.
        /// </summary>
        public string TitleFixed { get { return System.Web.HttpUtility.HtmlDecode(Title); } }
        public string Subtitle { get; set; }
        public string SubtitleFixed { get { return System.Web.HttpUtility.HtmlDecode(Subtitle); } }
        public string Url { get; set; }
        public string ImageSource { get; set; }

        #endregion
    }

    public class CommandListView : CommandListViewGeneric<CommandListCell>
    {
        public CommandListView() : base()
        {
        }
    }

    public class CommandListViewNoTint : CommandListViewGeneric<CommandListCellNoTint>
    {
        public CommandListViewNoTint() : base()
        {
        }
    }

    public class CommandListViewGeneric<CommandListCellT> : ListView 
    {
        public event EventHandler<ItemTappedEventArgs> ItemTappedHandled;

		#region Fields

        #endregion

        #region Constructor

        /// <summary>
        /// RetainElement caching makes the list create a cell per item rather than reuse cells.
        /// </summary>
        public CommandListViewGeneric(object viewModel = null)
            : base(ListViewCachingStrategy.RetainElement)
        {
            var template = new DataTemplate(typeof(CommandListCellT));
            template.SetBinding(TextCell.TextProperty, "TitleFixed");
            template.SetBinding(TextCell.DetailProperty, "SubtitleFixed");
            this.ItemTemplate = template;
            ItemTapped += (sender, args) =>
            {
                var item = (ICommandListItem)SelectedItem;
                // Selection is cleared right away so the tapped row does not stay highlighted.
                SelectedItem = null;
                try
                {
                    // Items without a URL get a toast instead of navigation and return before
                    // ItemTappedHandled is raised.
                    if (item == null || string.IsNullOrEmpty(item.Url))
                    {
                        var toaster = new Toaster();
                        toaster.Notify(item.Title, "No links are configured for this item.", null, null);
                        SelectedItem = null;
                        return;
                    }

                    bool modal = false;
                    // Starts false here because PageForUrl only ever sets modal to true and never
                    // resets it.
                    Page page = PageForUrl(item.Url, item.Title, ref modal);
                    if (page != null)
                    {
                        if (modal)
                        {
                            // Modal pages get their own BrandedNavigationPage; the rest open
                            // through BaseView on this view's navigation stack.
                            Navigation.PushModalAsync(new BrandedNavigationPage(page));
                        }
                        else
                        {
                            BaseView.OpenPage(Navigation, page as ContentPage);
                        }
                    }
                }
                catch (KeyNotFoundException)
                {
                    // A KeyNotFoundException while resolving the URL is reported as an
                    // unrecognized URL; any other exception shows its own message.
                    App.RootPage.DisplayAlert("Unrecognized URL", item.Url, "OK");
                }
                catch (Exception ee)
                {
                    App.RootPage.DisplayAlert("Error", ee.Message, "OK");
                }
                // Raised after a handled or failed navigation, but not after the early return for
                // items with no URL.
                ItemTappedHandled?.Invoke(this, args);
            };
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns null when the link was handled some other way or needs no page. Callers must
        /// start modal at false. It becomes true for the settings page and for links ending in
        /// apzr=browse, apzr=i or apzr=authweb.
        /// </summary>
        public static Page PageForUrl(string url, string title, ref bool modal)
        {
            Page page = null;

            // A tracking failure is only logged, so analytics never stops navigation.
            try {
                var xAppInfo = DependencyService.Get<IXAppInfo>();
                xAppInfo.TrackEvent("ListTap", new Dictionary<string, string>
                {
                    { "URL", url }
                });
            } catch (Exception ee) {
                Console.WriteLine(ee.GetBaseException().Message);
            }

            // url is rewritten in place before matching; for example, on iOS a store link is
            // switched to the itms-apps: scheme.
            WebViewWithStatus.UrlSpecialCases(ref url);

            // /u/# tag  must be signed in
            if (url.IndexOf("#apzr=auth") != -1)
                if (!AccountManager.Instance.Account.CheckSignedIn(App.RootPage))
                    return null;

            // Links that CheckAndHandleNonBrowserUrl opens in another app or the external browser
            // produce no page. The prefix tests below run in order, so menu:_sc_staff_/ and
            // menu:staff must stay ahead of the general menu: case, which would also match them.
            if (WebViewWithStatus.CheckAndHandleNonBrowserUrl(url))
            {
                // Don't touch
            }
            else if (url.Equals("/share_app"))
            {
                try {
                    CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage { Text = "Sample Club", Title = "Try out the Sample Club App!", Url = "https://club.example/" }, new Plugin.Share.Abstractions.ShareOptions() { ExcludedUIActivityTypes = new Plugin.Share.Abstractions.ShareUIActivityType[] { } });
                } catch (Exception e) {
                    App.RootPage.DisplayAlert("Share", $"Unable to share ({e.Message})", "OK");
                }
            }
            else if (url.StartsWith("menu:_sc_staff_/", StringComparison.InvariantCultureIgnoreCase))
            {
                ulong id;
                // The rest of the URL must parse as an unsigned integer, so menu:_sc_staff_/42
                // opens the list for id 42, and a non-numeric suffix gives no page.
                if (ulong.TryParse(url.Substring("menu:_sc_staff_/".Length), out id))
                {
                    page = new AnyBrandStaffListView(id);
                }
            }
            else if (url.StartsWith("menu:staff", StringComparison.InvariantCultureIgnoreCase))
            {
                // Characters from index 15 on are URL-decoded into the filter pattern; shorter
                // URLs, such as menu:staff alone, use .* instead.
                page = new InfoMenuView(
                    "staff",
                    "api/staff/",
                    title, true,
                    url.Length > 15 ? System.Web.HttpUtility.UrlDecode(url.Substring(15)) : ".*"
                );
            }
            else if (url.StartsWith("menu:", StringComparison.InvariantCultureIgnoreCase))
            {
                // Everything after the colon becomes the API path, so menu:events/today gives
                // api/events/today.
                string path = string.Format("api/{0}", url.Substring(url.IndexOf(':') + 1));

                page = new InfoMenuView(
                    "menu",
                    path,
                    title, false,
                    ".*"
                );
            }
            else if (url.StartsWith("/i", StringComparison.InvariantCultureIgnoreCase))
            {
                // The tag starts one character past /i, skipping its separator, so /i/news gives
                // tag news and path i?tag=news.
                string tag = url.Substring("/i".Length + 1);
                
                page = new InfoMenuView(
                    tag,
                    string.Format("i?tag={0}", tag),
                    title, false, 
                    ".*"
                );
            }
            else if (url == "/u/")
            {
                modal = true;
                page = new SettingsEditView();
            }
            else if (url == "/subscr_1/")
            {
                if (AccountManager.Instance.Account.CheckSignedIn(App.RootPage))
                    page = new SubscribeView(new SubscribeClassesViewModel());
            }
            else if (url == "/subscr_2/")
            {
                if (AccountManager.Instance.Account.CheckSignedIn(App.RootPage))
                    page = new SubscribeView(new SubscribeGroupsViewModel());
            }
            else if (url == URL_IGNORE)
            {
                // no - op
            }
            else if (url == URL_NOTIMPL)
            {
                App.NotImplementedAlert();
            }
            else if (url.StartsWith("internal:", StringComparison.InvariantCultureIgnoreCase))
            {
                // The text after internal: is handed to Shell navigation as a route without
                // waiting; failures go to LinkNotSupportedErrorHandler.
                string uri = url.Substring("internal:".Length);
                TaskUtilities.FireAndForgetSafeAsync (Shell.Current.GoToAsync (uri), new LinkNotSupportedErrorHandler ());
            }
            else if (url.EndsWith ("apzr=browse", StringComparison.InvariantCultureIgnoreCase)) {
                // modal is set even though no page is returned, so the caller pushes nothing and
                // the link opens only in the system browser.
                modal = true;
                // Open in system browser
                TaskUtilities.FireAndForgetSafeAsync(Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred));
            }
            else if(url.EndsWith("apzr=i", StringComparison.InvariantCultureIgnoreCase)) {
                modal = true;
                page = new WebViewModalPage(url, title);
            }
            else if (url.EndsWith ("apzr=authweb", StringComparison.InvariantCultureIgnoreCase)) {
                modal = true;
                page = new WebViewModalPage(url, title);
            }
            else
            {
                page = new NestingWebViewPage(url, title);
            }
            return page;
        }

        #endregion

        #region Constants

        /// <summary>
        /// URL_IGNORE links do nothing, and URL_NOTIMPL links show the not-implemented alert.
        /// </summary>
        public static readonly string URL_IGNORE = "/-";
        public static readonly string URL_NOTIMPL = "/todo";

        #endregion
    }
}
