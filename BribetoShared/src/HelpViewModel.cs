/*
 * Sends user feedback as a form POST and reports the outcome through the message bus. The server's
 * JSON reply is read as a SignUpResponse, and its Alert text becomes the message. On a success
 * status the current page is popped on the UI thread. A thrown exception's message is used as the
 * alert instead. Any non-empty alert is published as an AlertEvent titled with the Feedback
 * resource string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Bribeto.Shared.Events;
using Bribeto.SharedResources;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class HelpViewModel : BaseViewModel
    {
        public string alert { get; set; }

        public HelpViewModel()
        {
        }

        public async Task SendFeedback(FeedbackItem feedback)
        {
            // Local variable that collects the text to show. Null or empty at the end means no
            // AlertEvent is sent.
            string alert = null;
            try {
                string uri = "https://school.example/user/feedback";
                var post_params = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("email", feedback.Email),
                    new KeyValuePair<string, string>("msg", feedback.Message),
                };
                // With ConfigureAwait(false) the rest of the method may run off the UI thread,
                // which is why the page pop below is marshalled with BeginInvokeOnMainThread.
                var response = await App.restClient.PostAsync(uri, new FormUrlEncodedContent(post_params)).ConfigureAwait(false);
                SignUpResponse r = JsonConvert.DeserializeObject<SignUpResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                // The alert is taken before the status check, so the server's message is shown
                // even when the request failed.
                alert = r.Alert;
                if (response.IsSuccessStatusCode) {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try {
                            // An exception from PopAsync is caught and logged here, because this
                            // lambda runs outside the outer try.
                            await App.Navigation.PopAsync();
                        }
                        catch (Exception e) {
                            Console.WriteLine(e);
                        }
                    });
                }
            }
            catch (Exception e) {
                alert = e.Message;
            }

            if (!String.IsNullOrEmpty(alert))
            {
                AlertEvent alertEvent = new AlertEvent
                {
                    Title = AppResources.Feedback,
                    Alert = alert
                };
                MessageBus.Current.SendMessage(alertEvent);
            }
        }
    }
}
