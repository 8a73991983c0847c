/*
 * Keeps a filtered and sorted list of info menu items. The list is filled first from a JSON copy
 * cached in Preferences under the item path, then refreshed from the server. The constructor
 * chains a local load and then a remote fetch. The remote text is stored, and the local load
 * rerun, only when its MD5 checksum differs from the cached JSON's checksum, which the local load
 * records in the shared checksum field. Each load deserializes off the main thread and passes the
 * items to SortToTargetList on the main thread; the grouped subclass overrides that method to
 * group by tag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Linq;
using Xamarin.Forms;
using Bribeto.Shared;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using System.Security.Cryptography;
using System.Text;

namespace Bribeto.Shared
{
    public class InfoMenuManagerT<TListItem, TItem> : ProxyList<TListItem>, IInfoMenuManager where TItem : InfoMenu
    {
        /// <summary>
        /// Serves both as the Preferences key for the cached JSON and as the path of the remote
        /// request.
        /// </summary>
        protected string _urlPath;
        protected Regex _regex_tag;
        protected string checksum = "";

        public InfoMenuManagerT(string urlPath, string match_tag = ".*")
        {
            // A "#apzr=auth" suffix is cut off, so "info/x#apzr=auth" becomes "info/x". The bare
            // path is added once to the comma-separated pathsToClearOnLogout preference; the
            // Contains check prevents duplicates.
            int acidx = urlPath.IndexOf("#apzr=auth");
            if (acidx != -1)
            {
                urlPath = urlPath.Substring(0, acidx);
                string[] prefs = Preferences.Get("pathsToClearOnLogout", "").Split(",", StringSplitOptions.RemoveEmptyEntries);
                if (!prefs.Contains(urlPath))
                {
                    prefs = prefs.Append(urlPath).ToArray();
                    Preferences.Set("pathsToClearOnLogout", string.Join(",", prefs));
                }
            }
            _urlPath = urlPath;
            // The pattern is matched against each item's Tag, ignoring case and with ^ and $
            // matching at line breaks.
            _regex_tag = new Regex(match_tag, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // The remote fetch starts only after the local load ends, whether or not it failed, so
            // checksum holds the cached JSON's hash before the comparison.
            LoadLocalAsync().ContinueWith(ltask =>
            {
                if (ltask.IsFaulted)
                {
                    System.Console.WriteLine("InfoMenuManagerT LoadLocalAsync: {0}", ltask.Exception.GetBaseException().Message);
                }
                this.LoadRemoteAsync().ContinueWith(rtask =>
                {
                    if (rtask.IsFaulted)
                    {
                        System.Console.WriteLine("InfoMenuManagerT LoadRemoteAsync: {0}", rtask.Exception.GetBaseException().Message);
                        // The toast is raised on the main thread. Its text comes from the messages
                        // LoadRemoteAsync throws, passed through App.TranslateException.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            new Toaster().Notify("Campus App", App.TranslateException(rtask.Exception.GetBaseException().Message), TimeSpan.FromSeconds(2));
                        });
                    }
                });
            });
        }

        private string CalculateChecksum(string data)
        {
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                byte[] checkSum = md5.ComputeHash(Encoding.UTF8.GetBytes(data));
                // BitConverter.ToString gives hex byte pairs joined by hyphens. The value is only
                // compared for equality.
                return BitConverter.ToString(checkSum);
            }
        }
        public async Task LoadLocalAsync(bool reload = false)
        {
            await Task.Run(() =>
            {
                List<TItem> items;
                // With nothing cached, "[]" yields an empty list, so the first run shows nothing
                // until the remote fetch succeeds.
                var json = Preferences.Get(_urlPath, "[]");
                checksum = CalculateChecksum(json);
                items = JsonConvert.DeserializeObject<List<TItem>>(json, new InfoItemConverter<TItem>());
                Device.BeginInvokeOnMainThread(() =>
                {
                    SortToTargetList(items);
                });
            });
        }

        public virtual void SortToTargetList(object items)
        {
            // Items that have a FacilityId are dropped, and an item is kept only if its tag (a
            // null tag counts as empty) has at least one match. The default ".*" matches even an
            // empty tag with one empty match, so by default only the FacilityId test removes
            // items. Sorting is by Sequence, then Tag, Title and Subtitle.
            TargetList = (IEnumerable<TListItem>)(
                ((List<TItem>)items)
                .Where(i => !i.FacilityId.HasValue)
                .Select(i => new { i, matches = _regex_tag.Matches(i.Tag ?? "") })
                .Where(a => a.matches.Count > 0)
                .OrderBy(a => a.i.Sequence)
                .ThenBy(a => a.i.Tag)
                .ThenBy(a => a.i.Title)
                .ThenBy(a => a.i.Subtitle)
                .Select(a => a.i)
            );
        }
        public async Task LoadRemoteAsync()
        {
            // Paths starting with "http" in any case are used as full URLs. All others are
            // appended to the portal address.
            var url = _urlPath.StartsWith("http", StringComparison.OrdinalIgnoreCase) ?
                _urlPath :
                string.Format("https://portal.example/" + _urlPath);
            try
            {
                string ss = await App.restClient.GetStringAsync(url);
                string cs = CalculateChecksum(ss);
                if (cs != checksum)
                {
                    checksum = cs;
                    Preferences.Set(_urlPath, ss);
                    await LoadLocalAsync(true);
                }
                else
                {
                    System.Console.WriteLine("UNCHANGED: " + _urlPath);
                }
            }
            catch (HttpRequestException lc)
            {
                System.Console.WriteLine(lc.Message);

                // The status is read from the exception's message text. Exceptions thrown in this
                // clause are not caught by the catch below; they leave the method and reach the
                // constructor's continuation.
                if (lc.Message.Contains("403"))
                {
                    if (!AccountManager.Instance.Account.IsSignedIn)
                    {
                        throw new Exception("You must sign in to access this information.");
                    }
                    else
                    {
                        throw new Exception("This information has not been published.");
                    }
                }
                else if (lc.Message.Contains("404"))
                {
                    throw new Exception("This information is not available.");
                }
                else
                {
                    throw lc;
                }
            }
            catch (Exception lc)
            {
                System.Console.WriteLine(lc.Message);
                throw lc;
            }
        }
    }
    public class InfoMenuManager<TItem> : InfoMenuManagerT<InfoMenu, TItem> where TItem : InfoMenu
    {
        public InfoMenuManager(string urlPath, string match_tag = ".*") : base(urlPath, match_tag)
        {
        }

    }

    public class GroupedInfoMenuManager<TItem> : InfoMenuManagerT<Grouping<string, InfoMenu>, TItem> where TItem : InfoMenu
    {
        public GroupedInfoMenuManager(string urlPath, string match_tag = ".*") : base(urlPath, match_tag) { }

        public override void SortToTargetList(object items)
        {
            // Applies the same filter and order as the base class, then groups by Tag. GroupBy
            // keeps first-appearance order, so groups follow their first item in the sort, and the
            // items inside each group keep their sorted order.
            TargetList = ((List<TItem>)items)
                .Select(i => new { i, matches = _regex_tag.Matches(i.Tag ?? "") })
                .Where(a => !a.i.FacilityId.HasValue && a.matches.Count > 0)
                .OrderBy(a => a.i.Sequence)
                .ThenBy(a => a.i.Tag)
                .ThenBy(a => a.i.Title)
                .ThenBy(a => a.i.Subtitle)
                .Select(a => a.i)
                .GroupBy(i => i.Tag)
                .Select(grp => new Grouping<string, InfoMenu>(grp.Key, grp)
            );
        }
    }
}
