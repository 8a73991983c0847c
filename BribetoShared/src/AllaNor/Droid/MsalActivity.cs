/*
 * Exported Android activity that receives browser redirects matching the msauth scheme and auth
 * host, so MSAL's BrowserTabActivity can finish an interactive sign-in.
 */
using Android.App;
using Android.Content;
using Microsoft.Identity.Client;

namespace AllaNor.Droid
{
    [Activity(Exported = true)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault },
        DataHost = "auth",
        DataScheme = "msauth.com.bribeto.zalvetix")]
    public class MsalActivity : BrowserTabActivity { }
}
