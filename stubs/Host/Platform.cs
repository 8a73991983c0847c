// Stand-in for what Android and the Forms Android platform give the app: the main loop, the
// platform services, the device info and the system resources.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Bribeto.Host
{
    /// <summary>
    /// The app's main thread: runs posted work one item at a time, in order.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        int _busy;
        long _lastActivity = DateTime.UtcNow.Ticks;

        public Thread Thread { get; private set; }

        public static int PendingRequests;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            Invoke(() => d(state)).Wait();
        }

        public void Enqueue(Action action)
        {
            Touch();
            _queue.Add(action);
        }

        public void Touch() => Interlocked.Exchange(ref _lastActivity, DateTime.UtcNow.Ticks);

        public Task Invoke(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Starts the loop on its own thread.
        /// </summary>
        public void Start()
        {
            var started = new ManualResetEventSlim();
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                started.Set();
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    Interlocked.Exchange(ref _busy, 1);
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Unhandled on the main thread: " + ex);
                    }
                    Interlocked.Exchange(ref _busy, 0);
                    Touch();
                }
            }) { IsBackground = true, Name = "main" };
            Thread.Start();
            started.Wait();
        }

        /// <summary>
        /// Waits until the app has been quiet for a moment: no work queued, none running and no
        /// request to the server open.
        /// </summary>
        public void WaitIdle(int quietMs = 400, int maxMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMs);
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
                var quiet = DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastActivity);
                if (_queue.Count == 0 && _busy == 0 && PendingRequests == 0 && ThreadPool.PendingWorkItemCount == 0 && quiet > TimeSpan.FromMilliseconds(quietMs).Ticks)
                {
                    return;
                }
            }
        }
    }

    public class HostPlatformServices : IPlatformServices
    {
        readonly MainLoop _loop;

        public HostPlatformServices(MainLoop loop)
        {
            _loop = loop;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != _loop.Thread;
        /// <summary>
        /// The theme is always Light here; on a device it follows the system theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _loop.Enqueue(action);
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>
        /// The sizes are fixed and the element type and useOldSizes are ignored, whereas the
        /// Android platform picks named sizes using them.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage();

        /// <summary>
        /// The address is only written to the console; on Android the platform starts an activity
        /// to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[device] opens {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Enqueue(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every view measures 100 by 40 whatever its content and constraints, unlike Android,
            // which measures the native view.
            return new SizeRequest(new Size(100, 40));
        }
    }

    /// <summary>
    /// The app's own storage (Forms keeps its image cache there): a folder in the data folder.
    /// </summary>
    class HostStorage : IIsolatedStorageFile
    {
        static string Root => Directory.CreateDirectory(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "store")).FullName;

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    class HostTicker : Ticker
    {
        Timer _timer;

        protected override void DisableTimer() => _timer?.Dispose();

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
        }
    }

    class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(392, 850);
        public override double ScalingFactor => 2.75;
    }

    class HostSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary is returned, so none of the system styles that the Android platform
        /// supplies exist here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Joins Forms and ReactiveUI to the host's main loop, as Forms.Init does on the device.
    /// </summary>
    public static class HostPlatform
    {
        public static MainLoop Loop { get; private set; }

        public static void Init()
        {
            if (Loop != null)
            {
                return;
            }
            Loop = new MainLoop();
            Loop.Start();
            Device.PlatformServices = new HostPlatformServices(Loop);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(Loop);
        }
    }
}
