using System;
using System.IO;
using System.Linq;
using Bribeto.Host;
using Bribeto.Shared;
using Xamarin.Forms;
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
        /// Draws the screen until it shows the text, for work that runs off the main thread;
        /// returns every screen drawn.
        /// </summary>
        public string ShowUntil(string text)
        {
            var seen = "";
            for (var end = DateTime.UtcNow.AddSeconds(10); !seen.Contains(text) && DateTime.UtcNow < end; System.Threading.Thread.Sleep(100))
            {
                seen += Show();
            }
            return seen;
        }

        /// <summary>
        /// Runs code on the app's main thread and waits for the app to settle.
        /// </summary>
        public T OnMain<T>(Func<T> func)
        {
            _ = Screen;
            T result = default;
            HostPlatform.Loop.Invoke(() => result = func()).Wait();
            HostPlatform.Loop.WaitIdle();
            return result;
        }

        public void OnMain(Action action) => OnMain(() => { action(); return 0; });

        /// <summary>
        /// Runs the action and returns what the app printed meanwhile.
        /// </summary>
        public static string Printed(Action action)
        {
            var printed = new StringWriter();
            var console = Console.Out;
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        /// <summary>
        /// Back to the Home tab with every tab at its first page and no dialog open (leaving an
        /// active hall pass asks first).
        /// </summary>
        public void Home()
        {
            OnMain(() =>
            {
                Screen.DismissDialogs();
                while (Shell.Current.Navigation.ModalStack.Count > 0)
                {
                    Shell.Current.Navigation.PopModalAsync(false);
                }
            });
            var tabs = OnMain(() => Shell.Current.CurrentItem.Items.ToList());
            foreach (var tab in tabs.Where(t => t.Stack.Count > 1))
            {
                while (OnMain(() => tab.Stack.Count) > 1)
                {
                    OnMain(() =>
                    {
                        Screen.DismissDialogs();
                        Shell.Current.CurrentItem = tab;
                        _ = Shell.Current.GoToAsync("..");
                    });
                }
            }
            OnMain(() => Shell.Current.CurrentItem = tabs.First(t => t.Title == "Home"));
            Show();
        }

        /// <summary>
        /// Signs in as that user, as the sign-in page does, unless already signed in as them.
        /// </summary>
        public void SignIn(string email, string password)
        {
            if (AccountManager.Instance.Account.Email != email || !AccountManager.Instance.Account.IsSignedIn)
            {
                SignOut();
                OnMain(() => AccountManager.Instance.AppRegisterOrLogin(email, password)).Wait();
            }
            Home();
        }

        public void SignOut()
        {
            if (AccountManager.Instance.Account.IsSignedIn)
            {
                OnMain(() => AccountManager.LogoutAsync()).Wait();
            }
            Home();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
