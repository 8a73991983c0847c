using System.Net.Http;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// Platform independent cookie handling.
    /// </summary>
    public abstract class PersistentCookieHttpClientHandler : HttpClientHandler
    {
        /// <summary>
        /// Singleton instance for persisting cookies
        /// </summary>
        protected static PersistentCookieHttpClientHandler _instance;

        /// <summary>
        /// Singleton instance for persisting cookies
        /// </summary>
        public static PersistentCookieHttpClientHandler Instance
        {
            get
            {
                // A null lookup is not cached, so each access retries and callers must handle
                // null. Nothing here forces the registered handler to be the only instance.
                if (_instance == null)
                {
                    //Obtain the instance from Xamarin.Forms.DependencyService 
                    _instance = DependencyService.Get<PersistentCookieHttpClientHandler>();
                }
                // Callers share this one handler, so Load and Save act on the same cookie store.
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
