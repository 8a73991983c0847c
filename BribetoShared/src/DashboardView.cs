/*
 * Modal web page that loads the dashboard path with the in_app flag, passing null as the second
 * argument.
 */
using System.Reactive.Disposables;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class DashboardView : WebViewModalPage
    {
        public DashboardView() : base("https://app.example/dashboard/?in_app", null)
        {
        }
    }

}
