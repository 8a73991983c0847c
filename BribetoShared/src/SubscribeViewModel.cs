/*
 * Drives a subscribe/unsubscribe screen over a SubscribeManager. It loads the proxy list, filters
 * it by search text, and reloads it whenever the manager reports a changed subscription. IsBusy is
 * set before each load and cleared by the load callback or by a SubscribeFailEvent. OnFinished
 * refreshes the shared subscribed list and announces a user change, but only when a subscribe or
 * unsubscribe took place.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Bribeto.Shared.Events;

namespace Bribeto.Shared
{
    public class SubscribeViewModel : FacilityViewModel
    {
        private string searchText;
        public const string SearchTextPropertyName = "SearchText";

        public SubscribeViewModel(string endpoint = null)
        {
            // When no endpoint is given, the manager receives null.
            facilityManager = new SubscribeManager(endpoint);

            MessageBus.Current.Listen<SubscribeFailEvent>()
                .Subscribe(SubscribeFailEventHandler);

            DoRefresh = ReactiveCommand.Create(() => { Refresh(); });

            ((SubscribeManager)facilityManager).WhenAnyValue(vm => vm.LastChangedSubscribeId)
                .Where((long? id) => id != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((long? lastChangedSubscribeId) =>
                {
                    SearchText = "";
                    Refresh();
                });
        }

        public virtual string SearchPromptText()
        {
            return "Search";
        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Every assignment, including the empty string set after a subscription change,
                // re-runs the filter on the current list.
                SetProperty(ref searchText, value);
                ((SubscribeManager)facilityManager).FilterByText(FacilityModelProxyList, searchText);
            }
        }

        public ReactiveCommand<Unit, Unit> DoRefresh { get; protected set; }

        public void Refresh()
        {
            IsBusy = true;
            facilityManager.LoadList(FacilityModelProxyList, OnLoadListComplete);
        }

        public void OnFinished()
        {
            if (((SubscribeManager)facilityManager).SubOrUnsubOccurred)
            {
                // Passing true to LoadAsync forces a reload. It runs in the background, and the
                // UserChangedEvent is sent without waiting for it.
                TaskUtilities.FireAndForgetSafeAsync(SubscribedManager.Instance.LoadAsync(true));
                MessageBus.Current.SendMessage(new UserChangedEvent());
            }
        }

        public void OnLoadListComplete()
        {
            IsBusy = false;
        }

        protected void SubscribeFailEventHandler(object sender)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // A failed subscribe clears IsBusy on the UI thread, because otherwise only a
                // finished load would clear it.
                IsBusy = false;
            });
        }
    }
}
