/*
 * Shows a hall pass web page and lets the user end the pass, either with an End toolbar button or
 * by any Shell navigation attempted while the page is showing. Both paths run End, which reads the
 * pass id from the page's script, asks for confirmation and posts an "end" action to the API.
 * Afterwards they unhook the navigation handler and go back to the parent route.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;

namespace Bribeto.Shared
{
    public class HallPassStatusWebView : WebViewPage
    {
        protected ToolbarItem btnEnd;

        public HallPassStatusWebView(string urlparams) : base("https://app.example/user/hallpass/?" + urlparams, null)
        {
            this.Title = "Hall Pass";

            this.btnEnd = new ToolbarItem() { Text = "End", Priority = 0 };
            btnEnd.Clicked += async (sender, e) =>
            {
                await End();

                // Unhook before navigating, or the ".." navigation would raise Navigating again
                // and re-enter End.
                Shell.Current.Navigating -= this.Current_Navigating;
                // revert to tab home page
                await Shell.Current.GoToAsync("..");
            };

            this.ToolbarItems.Add(btnEnd);
        }

        private async Task<bool> End()
        {
            try
            {
                string hallpass = await _webView.EvaluateJavaScriptAsync("get_hallpass_id();");
                Console.WriteLine(string.Format("End Hall Pass: {0}", hallpass));
                // An empty id skips the prompt, and answering "No" for a non-empty id only logs a
                // keep event.
                if (!string.IsNullOrEmpty(hallpass) &&
                    await DisplayAlert(this.Title, "End this Hall Pass?", "Yes", "No"))
                {
                    MultipartFormDataContent content = new MultipartFormDataContent("---8d0f01e6b3b5dafaaadxxyx");
                    content.Add(new StringContent("end"), "action");
                    var response = await App.restClient.PostAsync("https://app.example/api/hallpass/" + hallpass, content);
                    // A failure status throws into the catch below, which shows the message as a
                    // toast.
                    response.EnsureSuccessStatusCode();
                }
                else if (!string.IsNullOrEmpty(hallpass))
                {
                    DependencyService.Get<IXAppInfo>().TrackEvent("hallpass_end_keep");
                }
                else
                {
                    DependencyService.Get<IXAppInfo>().TrackEvent("hallpass_end_none");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("End Hall Pass: {0}", ex.GetBaseException().Message));
                new Toaster().Notify(this.Title, ex.GetBaseException().Message);
            }

            // The result is true even when ending failed or was declined.
            return true;
        }

        private async void Current_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            // The pending navigation is cancelled so the pass can be handled first; if it cannot
            // be cancelled, it proceeds while End runs.
            if (e.CanCancel)
            {
                e.Cancel();
            }

            await End();

            Shell.Current.Navigating -= this.Current_Navigating;
            // revert to tab home page
            await Shell.Current.GoToAsync("..");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so the handler is attached only while the
            // page is shown.
            Shell.Current.Navigating += this.Current_Navigating;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Shell.Current.Navigating -= this.Current_Navigating;
        }
    }
}
