/*
 * Exposes the calendar events that ActivityManager has loaded, plus two commands: one that
 * refreshes that data while toggling IsBusy, and one that opens the webcal page and records an
 * analytics event. The Events collection is taken once, in the constructor, so later loads must
 * fill that same collection object for the view to see them.
 */
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Plugin.Calendar.Models;

namespace Bribeto.Shared
{
    public class ActivityViewModel : ReactiveObject
    {
        public EventCollection Events { get; set; }

        bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { this.RaiseAndSetIfChanged(ref _IsBusy, value); }
        }

        public ActivityViewModel()
        {
            // The command's output is the Task from the async lambda, so the command completes as
            // soon as that Task starts.
            DoLoadItems = ReactiveCommand.Create(async () => { await DoLoadItemsImpl(); });

            DoWebcal = ReactiveCommand.Create(() => { return DoWebcalImpl(); });

            // GetInstance_EnsureLoaded runs before Events is read, so TargetList2 is read from a
            // loaded manager.
            this.Events = ActivityManager.GetInstance_EnsureLoaded().TargetList2;
        }
        public ReactiveCommand<Unit, Task> DoLoadItems { get; protected set; }

        protected async Task DoLoadItemsImpl()
        {
            try
            {
                Console.WriteLine("DoLoadItemsImpl");
                // IsBusy is cleared on both the success path and the catch path, so a failed load
                // does not leave the spinner running.
                IsBusy = true;
                await ActivityManager.Instance.GetDataAsync();
                IsBusy = false;
            }
            catch (Exception e)
            {
                Console.WriteLine($"{nameof(ActivityViewModel)}.LoadItems {e.GetBaseException().Message}");
                IsBusy = false;
            }
        }

        public ReactiveCommand<Unit, Task> DoWebcal { get; protected set; }

        protected async Task DoWebcalImpl()
        {
            // The tracking event is sent only after the page push has been awaited, so a failed
            // push skips it.
            await App.Navigation.PushAsync(new WebViewPage("https://school.example/api/webcal/"));
            DependencyService.Get<IXAppInfo>().TrackEvent("WebCal_button", new System.Collections.Generic.Dictionary<string, string>());
        }
    }
}
