/*
 * Keeps cookies in Android's shared WebView CookieManager. Cookies from a response header are
 * always stored against Config.URL_BASE and read back by the requested URL's base address, and
 * logout clears every cookie.
 */
using Bribeto.Shared;

using Android.Runtime;
using Android.Webkit;

[assembly: Xamarin.Forms.Dependency(typeof(AllaNorX.Droid.PersistentCookies_Droid))]
namespace AllaNorX.Droid
{
    public class PersistentCookies_Droid : PersistentCookies
    {
        public override string GetHeader(string url)
        {                       
            return CookieManager.Instance.GetCookie(GetBaseUrl(url ));            
        }

        public override void SaveFromHeader(string cookieHeader)
        {
            CookieManager cookieM = CookieManager.Instance;
            cookieM.SetAcceptCookie(true);
            cookieM.SetCookie(Config.URL_BASE, cookieHeader);
            // Flush writes the stored cookies to persistent storage right away instead of waiting
            // for a later sync.
            CookieManager.Instance.Flush();
        }

        public override void HandleLogout(string url)
        {
            // Clears all cookies whatever URL is passed in, and the null callback asks for no
            // completion notice.
            CookieManager.Instance.RemoveAllCookies(null);
        }
    }
}
