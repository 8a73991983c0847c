/*
 * Subscription screen for groups, which starts loading its list at construction.
 */
using System.Reactive;
using ReactiveUI;

namespace Bribeto.Shared
{
    public class SubscribeGroupsViewModel : SubscribeViewModel
    {
        public SubscribeGroupsViewModel() : base()
        {
            FacilityModelProxyList = new GroupsProxyList();
            IsBusy = true;
            facilityManager.LoadList(FacilityModelProxyList, OnLoadListComplete);
        }
    }
}
