/*
 * Base for views that show subscribed facilities from the shared SubscribedManager. Subclasses
 * call Init with their proxy list, which stores the list and starts a load that clears IsBusy on
 * the UI thread when done. A SubscribedRefreshedEvent on the message bus hands the current list
 * back to the manager's SetCollection. AppRefreshCommand re-runs account registration or login
 * behind an IsBusy guard, shows a short toast, and records an analytics event.
 * DefaultFacilityViewModel is the one subclass here with a public constructor.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Xamarin.Essentials;
using Bribeto.Shared.Events;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class DefaultFacilityViewModel : SubscribedViewModel
    {

        public DefaultFacilityViewModel() : base()
        {
            Init(new DefaultFacilityProxyList());
        }
    }

    public class SubscribedViewModel : FacilityViewModel
    {
        public MsgManager FacilityNewsManager { get; set; }

        public readonly ReactiveCommand<Unit, Task> AppRefreshCommand;
        /// <summary>
        /// Alias of AppRefreshCommand, so binding to either name runs the same refresh.
        /// </summary>
        public ReactiveCommand<Unit, Task> ShowCommand => AppRefreshCommand;

        protected SubscribedViewModel()
        {
            MessageBus.Current.Listen<SubscribedRefreshedEvent>()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(SubscribedRefreshedEventHandler);

            // Every subclass shares the single SubscribedManager and MsgManager instances.
            facilityManager = SubscribedManager.Instance;
            FacilityNewsManager = MsgManager.Instance;

            AppRefreshCommand = ReactiveCommand.Create(async () =>
            {
                // An execution that starts while IsBusy is true, whether from a refresh or a load,
                // returns immediately without any work.
                if (IsBusy)
                    return;

                try
                {
                    IsBusy = true;
                    Toaster tmp = new Toaster();
                    tmp.Notify("Demo School", "Checking for app updates...", TimeSpan.FromSeconds(2));
                    DependencyService.Get<IXAppInfo>().TrackEvent("AppRefreshCommand", new System.Collections.Generic.Dictionary<string, string>());
                    // Null credentials are passed and the third argument is false. Any exception
                    // is only logged, and finally clears IsBusy.
                    await AccountManager.Instance.AppRegisterOrLogin(null, null, false);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetBaseException().Message);
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        protected virtual void OnLoadListComplete()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
            });
        }

        protected void Init(FacilityModelProxyList list)
        {
            // The list must be assigned before Reload, because LoadList reads
            // FacilityModelProxyList.
            FacilityModelProxyList = list;
            Reload();
        }

        protected void Reload()
        {
            facilityManager.LoadList(FacilityModelProxyList, OnLoadListComplete);
        }

        /// <summary>
        /// Uses a safe cast, so nothing happens if facilityManager is not a SubscribedManager.
        /// </summary>
        private void SubscribedRefreshedEventHandler(SubscribedRefreshedEvent obj)
        {
            (facilityManager as SubscribedManager)?.SetCollection(FacilityModelProxyList);
        }
    }
}
