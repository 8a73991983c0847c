using System;
using System.IO;
using Bribeto.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bribeto.Tests
{
    /// <summary>
    /// One app for the whole run, started as the host starts it, with the server stand-in
    /// in-process and a fresh data folder.
    /// </summary>
    public class AppFixture
    {
        public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "bribeto-tests-" + Guid.NewGuid().ToString("N"));

        static readonly Lazy<Screen> _screen = new Lazy<Screen>(() =>
        {
            Environment.SetEnvironmentVariable("BRIBETO_DATA_DIR", DataDir);
            return HostApp.Start(HostApp.ServerAddress());
        });

        public Screen Screen => _screen.Value;

        /// <summary>
        /// Types one command as the user would and returns the screen after the app settles.
        /// </summary>
        public string Do(string command)
        {
            var screen = Screen;
            string error = null;
            HostPlatform.Loop.Invoke(() => error = screen.Execute(command)).Wait();
            Assert.Null(error);
            HostPlatform.Loop.WaitIdle();
            return Show();
        }

        public string Show()
        {
            var screen = Screen;
            string text = null;
            HostPlatform.Loop.Invoke(() => text = screen.Render()).Wait();
            return text;
        }

        /// <summary>
        /// Runs code on the app's main thread and waits for the app to settle.
        /// </summary>
        public void OnMain(Action action)
        {
            _ = Screen;
            HostPlatform.Loop.Invoke(action).Wait();
            HostPlatform.Loop.WaitIdle();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
