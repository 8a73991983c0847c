/*
 * Loads hall-pass destinations from the server, posts the chosen one, and shows the returned
 * pass's status page. HallPassContentView creates the view model and binds a picker to its
 * destination list and selection. It also starts loading the destinations as soon as it is built.
 * Submit is enabled only once a destination is chosen. A successful request stores the pass's
 * expiry in Settings and its parameters in Preferences. CheckIfUnexpired later reads both values
 * back to reopen the status page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// The same shape is read from both the destination list request and the submit response.
    /// Loading destinations uses only Destinations; submitting uses Expires, Params and Alert.
    /// </summary>
    public class HallPassResponse
    {
        [JsonProperty("destinations")]
        public List<string> Destinations { get; set; }

        [JsonProperty("expires")]
        public DateTime Expires { get; set; }

        [JsonProperty("params")]
        public string Params { get; set; }

        [JsonProperty("alert")]
        public string Alert { get; set; }
    }

    /// <summary>
    /// Asks the server for a hall pass to the chosen destination and shows its status page. The
    /// pass's expiry and parameters are kept, so an unexpired pass comes back at the next start.
    /// </summary>
    public class HallPassViewModel : ReactiveObject
    {
        /// <summary>
        /// Public so other code can use the same preference key that SubmitAsync writes and
        /// CheckIfUnexpired reads.
        /// </summary>
        public const string PREFS_HALLPASS_PARAMS = "hallpass_params";
        const string URL_HALLPASS = "https://app.example/api/hallpass/";

        List<string> _destinations = new List<string>();
        public List<string> Destinations
        {
            get => _destinations;
            set => this.RaiseAndSetIfChanged(ref _destinations, value);
        }

        string _destination;
        public string Destination
        {
            get => _destination;
            set => this.RaiseAndSetIfChanged(ref _destination, value);
        }

        public ReactiveCommand<Unit, Unit> Submit { get; }

        public HallPassViewModel()
        {
            // The command's can-execute stream follows Destination, so a null or empty destination
            // keeps Submit disabled.
            Submit = ReactiveCommand.CreateFromTask(SubmitAsync,
                this.WhenAnyValue(vm => vm.Destination).Select(d => !string.IsNullOrEmpty(d)));
        }

        public async Task LoadDestinationsAsync()
        {
            var json = await App.restClient.GetStringAsync(URL_HALLPASS);
            // Assigning a new list raises a change notification, which makes the bound picker show
            // the new destinations.
            Destinations = JsonConvert.DeserializeObject<HallPassResponse>(json).Destinations;
        }

        protected async Task SubmitAsync()
        {
            // When the account is not signed in, this returns without sending the request or
            // showing any message of its own.
            if (!AccountManager.Instance.Account.CheckSignedIn(App.RootPage))
            {
                return;
            }
            var content = new FormUrlEncodedContent(new Dictionary<string, string> { { "dest", Destination } });
            var response = await App.restClient.PostAsync(URL_HALLPASS, content);
            var pass = JsonConvert.DeserializeObject<HallPassResponse>(await response.Content.ReadAsStringAsync());
            // Either a failed status or a non-empty Alert counts as a refusal. The toast shows
            // Alert when present and otherwise the HTTP reason phrase, and nothing is stored in
            // that case.
            if (!response.IsSuccessStatusCode || !string.IsNullOrEmpty(pass.Alert))
            {
                new Toaster().Notify(Config.HALLPASS_LBL, pass.Alert ?? response.ReasonPhrase);
                return;
            }
            // Expiry and parameters are saved before the page is pushed, so CheckIfUnexpired can
            // reopen this pass on a later start.
            Settings.HallPassExpires = pass.Expires;
            Preferences.Set(PREFS_HALLPASS_PARAMS, pass.Params);
            await App.Navigation.PushAsync(new HallPassStatusWebView(pass.Params));
        }

        /// <summary>
        /// Opens the status page again while the last pass has not expired.
        /// </summary>
        public static void CheckIfUnexpired(object sender)
        {
            // The stored expiry is compared with the current UTC time; once it has passed, nothing
            // is opened.
            if (Settings.HallPassExpires > DateTime.UtcNow)
            {
                // A missing key yields an empty string, so the status page then opens with no
                // parameters.
                var urlparams = Preferences.Get(PREFS_HALLPASS_PARAMS, "");
                // Navigation is marshalled onto the main thread, and the push task is not awaited
                // by this method.
                Device.BeginInvokeOnMainThread(() =>
                    App.Navigation.PushAsync(new HallPassStatusWebView(urlparams)).FireAndForgetSafeAsync());
            }
        }
    }

    /// <summary>
    /// The destination picker and the Submit button.
    /// </summary>
    public class HallPassContentView : ContentView
    {
        public HallPassViewModel ViewModel { get; } = new HallPassViewModel();

        public HallPassContentView()
        {
            var pickerCell = new ReactivePickerCell { ViewModel = ViewModel };
            // Both bindings name the view model as their source directly, so they do not depend on
            // this view's BindingContext.
            pickerCell.Picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(HallPassViewModel.Destinations), source: ViewModel));
            // TwoWay writes the picker's selection back to Destination, which re-evaluates whether
            // Submit is enabled.
            pickerCell.Picker.SetBinding(Picker.SelectedItemProperty, new Binding(nameof(HallPassViewModel.Destination), BindingMode.TwoWay, source: ViewModel));

            var submitCell = new ReactiveSubmitCell { ViewModel = ViewModel };
            submitCell.button.Command = ViewModel.Submit;

            Content = new TableView
            {
                Intent = TableIntent.Form,
                Root = new TableRoot { new TableSection(Config.HALLPASS_LBL) { pickerCell, submitCell } }
            };
            // Loading starts at the end of the constructor without being awaited; any failure goes
            // to the given error handler rather than to the caller.
            ViewModel.LoadDestinationsAsync().FireAndForgetSafeAsync(new LinkNotSupportedErrorHandler());
        }
    }

    public class HallPassView : BaseView
    {
        public HallPassView()
        {
            Title = Config.HALLPASS_LBL;
            Content = new HallPassContentView();
        }
    }
}
