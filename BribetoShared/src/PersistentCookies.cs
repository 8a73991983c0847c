using System;
using System.Net.Http;
using Xamarin.Forms;
using System.Net;
using System.Net.Http.Headers;

namespace Bribeto.Shared
{
    /// <summary>
    /// Platform specific cookie handling.
    /// </summary>
    public abstract class PersistentCookies
    {
        /// <summary>
        /// Singleton
        /// </summary>
        protected static PersistentCookies _instance;

        /// <summary>
        /// Singleton instance for persisting cookies
        /// </summary>
        public static PersistentCookies Instance
        {
            // The check and assignment are not locked, so concurrent first calls may each run the
            // lookup.
            get
            {
                // The lookup result is cached only when non-null, so a missing platform
                // registration is retried on every access and the getter can return null.
                if (_instance == null)
                {
                    //Obtain the instance from Xamarin.Forms.DependencyService 
                    _instance = DependencyService.Get<PersistentCookies>();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Gets the url for a given domain and port
        /// </summary>
        /// <param name="url">URL to get the base of.</param>
        /// <returns>The base URL.</returns>
        protected static string GetBaseUrl(string url)
        {
            int slash = url.IndexOf("/", 8);
            url = slash < 0 ? url + "/" : url.Substring(0, slash + 1); // strip out extra crap after the domain
            return url;
        }

        /// <summary>
        /// Gets the cookie header for the given URL
        /// </summary>
        /// <param name="url">URL to get the cookie header for.</param>
        public abstract string GetHeader(string url);

        /// <summary>
        /// Saves the cookie to storage
        /// </summary>
        /// <param name="cookieHeader">Cookie header.</param>
        public abstract void SaveFromHeader(string cookieHeader);

        /// <summary>
        /// Handle when a user logs out.
        /// </summary>
        /// <param name="url">URL to clear cookies from</param>
        public abstract void HandleLogout(string url);
    }
}
