/*
 * Lazily created single instance of the subscribed-classes view model over a ClassesProxyList.
 */
using Newtonsoft.Json;

namespace Bribeto.Shared
{
    public class SubscribedClassesViewModel : SubscribedViewModel
    {
        protected static SubscribedClassesViewModel _instance;

        public static SubscribedClassesViewModel Instance
        {
            get
            {
                // Created on first access and reused afterwards; the protected constructor keeps
                // outside callers on Instance.
                _instance = _instance ?? new SubscribedClassesViewModel();
                return _instance;
            }
        }
        protected SubscribedClassesViewModel() : base()
        {
            Init(new ClassesProxyList());
        }
    }
}
