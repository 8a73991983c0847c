using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// HTTP client for the app's servers. Each request carries the platform's cookies for its base
    /// URL, and the cookies that come back are stored there. A platform may register its own
    /// HttpMessageHandler with the DependencyService.
    /// </summary>
    public class RestClient
    {
        protected HttpClient _client;

        public RestClient()
        {
            _client = new HttpClient(DependencyService.Get<HttpMessageHandler>() ?? new HttpClientHandler { UseCookies = false }, false);
        }

        /// <summary>
        /// Throws HttpRequestException with the status ("304 NotModified") on a non-success answer.
        /// With a lastModKey, sends If-Modified-Since from the stored Last-Modified and stores the
        /// new one.
        /// </summary>
        public async Task<string> GetStringAsync(string url, string lastModKey = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (lastModKey != null)
            {
                var lastMod = Preferences.Get(lastModKey, DateTime.MinValue);
                if (lastMod > DateTime.MinValue)
                {
                    request.Headers.IfModifiedSince = new DateTimeOffset(lastMod, TimeSpan.Zero);
                }
            }
            var response = await SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"{(int)response.StatusCode} {response.StatusCode}", null, response.StatusCode);
            }
            if (lastModKey != null && response.Content.Headers.LastModified.HasValue)
            {
                Preferences.Set(lastModKey, response.Content.Headers.LastModified.Value.UtcDateTime);
            }
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public Task<HttpResponseMessage> PostAsync(string url, HttpContent content)
        {
            return SendAsyncWithHeaders(HttpMethod.Post, url, content);
        }

        public Task<HttpResponseMessage> SendAsyncWithHeaders(HttpMethod method, string url, HttpContent content)
        {
            return SendAsync(new HttpRequestMessage(method, url) { Content = content });
        }

        protected async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            var cookies = PersistentCookies.Instance?.GetHeader(request.RequestUri.ToString());
            if (!string.IsNullOrEmpty(cookies))
            {
                request.Headers.TryAddWithoutValidation("Cookie", cookies);
            }
            var response = await _client.SendAsync(request).ConfigureAwait(false);
            if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
            {
                foreach (var setCookie in setCookies)
                {
                    PersistentCookies.Instance?.SaveFromHeader(setCookie);
                }
            }
            return response;
        }
    }
}
