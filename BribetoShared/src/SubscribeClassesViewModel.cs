/*
 * Subscription screen for all classes, which starts loading its list as soon as it is constructed.
 */
using System.Reactive;
using ReactiveUI;

namespace Bribeto.Shared
{
    public class SubscribeClassesViewModel : SubscribeViewModel
    {
        public SubscribeClassesViewModel() : base()
        {
            // The base constructor has already created facilityManager, so the load below has a
            // manager. OnLoadListComplete clears IsBusy when the load finishes.
            FacilityModelProxyList = new AllClassesProxyList();
            IsBusy = true;
            facilityManager.LoadList(FacilityModelProxyList, OnLoadListComplete);
        }

        public override string SearchPromptText()
        {
            return "Search";
        }
    }
}
