// Stand-in for Xamarin.Essentials: the members the app calls. Preferences are kept in a file in the
// app's data folder; what would open another app on the device prints one line instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The app's data folder: BRIBETO_DATA_DIR, else a folder in the user's local data.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("BRIBETO_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bribeto");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>
    /// Every Get and Set reads or rewrites the whole JSON file under one lock, where
    /// Xamarin.Essentials uses the platform's own preference store.
    /// </summary>
    public static class Preferences
    {
        static readonly object _lock = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        /// <summary>
        /// The preferences file, or the file of the named shared preferences.
        /// </summary>
        static Dictionary<string, string> Load(string sharedName = null)
        {
            var path = sharedName == null ? FilePath : Path.Combine(FileSystem.AppDataDirectory, sharedName + ".json");
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        static T GetValue<T>(string key, T defaultValue, Func<string, T> parse, string sharedName = null)
        {
            lock (_lock)
            {
                return Load(sharedName).TryGetValue(key, out var s) && s != null ? parse(s) : defaultValue;
            }
        }

        static void SetValue(string key, string value)
        {
            lock (_lock)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
        }

        public static string Get(string key, string defaultValue) => GetValue(key, defaultValue, s => s);
        /// <summary>
        /// This overload reads a separate file per shared name, but no Set overload takes a shared
        /// name here, unlike Xamarin.Essentials.
        /// </summary>
        public static string Get(string key, string defaultValue, string sharedName) => GetValue(key, defaultValue, s => s, sharedName);
        public static bool Get(string key, bool defaultValue) => GetValue(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => GetValue(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));
        public static long Get(string key, long defaultValue) => GetValue(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));
        public static DateTime Get(string key, DateTime defaultValue) => GetValue(key, defaultValue, s => DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)));

        public static void Set(string key, string value) => SetValue(key, value);
        public static void Set(string key, bool value) => SetValue(key, value.ToString());
        public static void Set(string key, int value) => SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value) => SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => SetValue(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        public static void Remove(string key)
        {
            lock (_lock)
            {
                var all = Load();
                if (all.Remove(key))
                {
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
                }
            }
        }
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public sealed class DeviceIdiom
    {
        public static readonly DeviceIdiom Phone = new DeviceIdiom();
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always a physical phone, where Xamarin.Essentials reports the device the app runs on.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Physical;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public struct DisplayInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Density { get; set; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// A fixed 1080 by 2340 display at density 2.75, where Xamarin.Essentials reads the real
        /// main display.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo { Width = 1080, Height = 2340, Density = 2.75 };
    }

    public static class MainThread
    {
        public static Task InvokeOnMainThreadAsync(Action action) => Xamarin.Forms.Device.InvokeOnMainThreadAsync(action);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[device] browser opens {uri}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[device] mail app opens a message to {string.Join(", ", message.To ?? new List<string>())}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Console.WriteLine($"[device] phone dials {number}");
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string[] recipients)
        {
            Body = body;
            Recipients = recipients;
        }

        public string Body { get; }
        public string[] Recipients { get; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Console.WriteLine($"[device] messaging app opens a message to {string.Join(", ", message.Recipients)}");
            return Task.CompletedTask;
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// A fixed name, where Xamarin.Essentials returns the installed app's own package name.
        /// </summary>
        public static string PackageName => "com.example.schoolapp";
        public static void ShowSettingsUI() => Console.WriteLine("[device] settings app opens this app's settings");
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        /// <summary>
        /// The newest picture in the Pictures folder of the app's data folder; null (cancelled) when
        /// there is none.
        /// </summary>
        public static Task<FileResult> PickPhotoAsync()
        {
            var dir = new DirectoryInfo(Path.Combine(FileSystem.AppDataDirectory, "Pictures"));
            var newest = dir.Exists ? dir.GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault() : null;
            Console.WriteLine($"[device] photo picker: {(newest == null ? "no photo in " + dir.FullName : newest.Name)}");
            return Task.FromResult(newest == null ? null : new FileResult(newest.FullName));
        }
    }
}
