/*
 * Lazily created single instance of the subscribed-groups view model over a GroupsProxyList.
 */
namespace Bribeto.Shared
{
    public class SubscribedGroupsViewModel : SubscribedViewModel
    {
        protected static SubscribedGroupsViewModel _instance;

        public static SubscribedGroupsViewModel Instance
        {
            get
            {
                // The first read creates the instance and its constructor starts a load; later
                // reads return that instance.
                _instance = _instance ?? new SubscribedGroupsViewModel();
                return _instance;
            }
        }

        protected SubscribedGroupsViewModel() : base()
        {
            Init(new GroupsProxyList());
        }
    }
}
