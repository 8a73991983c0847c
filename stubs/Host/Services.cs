// Stand-ins for the platform services that the Android head registers: app info, locale, the
// database file, the cookie store, Google sign-in, and the way to the school's servers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Bribeto.Shared;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bribeto.Host
{
    public class HostAppInfo : IXAppInfo
    {
        static Version AppVersion => typeof(App).Assembly.GetName().Version;

        public string GetVersionName() => $"{AppVersion.Major}.{AppVersion.Minor}.{AppVersion.Build}";
        public int GetVersionCode() => AppVersion.Major * 10000 + AppVersion.Minor * 100 + AppVersion.Build;
        public void OpenCalendar(DateTime date) => Console.WriteLine($"[device] calendar app opens {date:d}");

        /// <summary>
        /// No other app on this device takes web addresses.
        /// </summary>
        public bool OpenInAppIfInstalled(string web_url) => false;

        public void TrackEvent(string eventName) => Console.WriteLine($"[track] {eventName}");

        public void TrackEvent(string eventName, IDictionary<string, string> parameters)
        {
            Console.WriteLine($"[track] {eventName} {string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))}");
        }
    }

    public class HostLocalize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentCulture;
    }

    public class HostDb : IAllaNorDB
    {
        public SQLite.SQLiteAsyncConnection GetDatabaseConnection()
        {
            return new SQLite.SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "ft_v219.db3"), true);
        }
    }

    /// <summary>
    /// Cookies by domain, kept in the data folder. A cookie without a Domain belongs to
    /// Config.URL_BASE, where the device stores them.
    /// </summary>
    public class HostCookies : PersistentCookies
    {
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "cookies.json");

        Dictionary<string, Dictionary<string, string>> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath))
                : new Dictionary<string, Dictionary<string, string>>();
        }

        public override string GetHeader(string url)
        {
            var host = new Uri(GetBaseUrl(url)).Host;
            var cookies = Load().Where(d => host == d.Key || host.EndsWith("." + d.Key)).SelectMany(d => d.Value);
            return string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value));
        }

        public override void SaveFromHeader(string cookieHeader)
        {
            var parts = cookieHeader.Split(';').Select(p => p.Trim()).ToList();
            var nameValue = parts[0].Split('=', 2);
            var domain = parts.Skip(1).Select(p => p.Split('=', 2)).Where(p => p[0].Equals("Domain", StringComparison.OrdinalIgnoreCase))
                .Select(p => p[1].TrimStart('.')).FirstOrDefault() ?? new Uri(Config.URL_BASE).Host;
            var expired = parts.Any(p => p.Equals("Max-Age=0", StringComparison.OrdinalIgnoreCase));
            var all = Load();
            if (!all.ContainsKey(domain))
            {
                all[domain] = new Dictionary<string, string>();
            }
            if (expired || nameValue.Length < 2 || nameValue[1] == "")
            {
                all[domain].Remove(nameValue[0]);
            }
            else
            {
                all[domain][nameValue[0]] = nameValue[1];
            }
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
        }

        public override void HandleLogout(string url)
        {
            File.Delete(FilePath);
        }
    }

    /// <summary>
    /// Stand-in for the Google sign-in service: the account picker always takes the hinted
    /// account, and its token names it. Without a hint the user cancels.
    /// </summary>
    public class HostGoogleSignin : IGoogleSigninService
    {
        public void Login(Action<GoogleLoginResponse> OnLoginComplete, string loginHint = "")
        {
            Console.WriteLine($"[device] Google account picker: {(string.IsNullOrEmpty(loginHint) ? "cancelled" : loginHint)}");
            Task.Run(() => OnLoginComplete(new GoogleLoginResponse
            {
                AuthCode = string.IsNullOrEmpty(loginHint) ? "" : "google-account:" + loginHint,
                Message = string.IsNullOrEmpty(loginHint) ? "Sign In was cancelled." : ""
            }));
        }

        public void Logout() => Console.WriteLine("[device] Google sign-out");
    }

    /// <summary>
    /// Sends the requests for the school's servers to the server given by the setting, as
    /// server/host/path.
    /// </summary>
    public class ServerHandler : DelegatingHandler
    {
        public static readonly string[] Hosts = { "school.example", "app.example", "portal.example" };

        readonly Uri _server;

        public ServerHandler(Uri server) : base(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false })
        {
            _server = server;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (Hosts.Contains(request.RequestUri.Host))
            {
                request.RequestUri = new Uri(_server, request.RequestUri.Host + request.RequestUri.PathAndQuery);
            }
            Interlocked.Increment(ref MainLoop.PendingRequests);
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                Interlocked.Decrement(ref MainLoop.PendingRequests);
                HostPlatform.Loop.Touch();
            }
        }
    }

    public static class HostServices
    {
        /// <summary>
        /// Registers the platform services as the Android head does, with the server at the given
        /// address.
        /// </summary>
        public static void Register(Uri server)
        {
            DependencyService.Register<IXAppInfo, HostAppInfo>();
            DependencyService.Register<ILocalize, HostLocalize>();
            DependencyService.Register<IAllaNorDB, HostDb>();
            DependencyService.Register<PersistentCookies, HostCookies>();
            DependencyService.Register<IGoogleSigninService, HostGoogleSignin>();
            DependencyService.RegisterSingleton<HttpMessageHandler>(new ServerHandler(server));
        }
    }
}
