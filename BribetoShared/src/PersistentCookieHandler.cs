using System.Net.Http;
using Xamarin.Forms;
using ModernHttpClient;

namespace Bribeto.Shared
{
    /// <summary>
    /// Platform specific cookie handling.
    /// </summary>
    public abstract class PersistentCookieHandler : NativeCookieHandler
    {
        /// <summary>
        /// Singleton instance for persisting cookies
        /// </summary>
        protected static PersistentCookieHandler _instance;

        /// <summary>
        /// Singleton instance for persisting cookies
        /// </summary>
        public static PersistentCookieHandler Instance
        {
            get
            {
                // A null lookup result is never cached; every access asks the service locator
                // again until a platform implementation is registered.
                if (_instance == null)
                {
                    //Obtain the instance from Xamarin.Forms.DependencyService 
                    _instance = DependencyService.Get<PersistentCookieHandler>();
                }
                // The check is unlocked, so simultaneous first calls may each perform the lookup.
                return _instance;
            }
        }

        /// <summary>
        /// Loads the cookies
        /// </summary>
        public abstract void Load();

        /// <summary>
        /// Saves the cookie to the store
        /// </summary>
        public abstract void Save();
    }
}
