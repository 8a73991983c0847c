// The start of the app on this machine, in place of the Android head's MainActivity: sets up the
// platform, starts the app, then draws the screen after each typed command.
using System;
using System.Threading;
using Bribeto.Server;
using Bribeto.Shared;
using Xamarin.Forms;

namespace Bribeto.Host
{
    public static class HostApp
    {
        public static App App { get; private set; }
        public static Screen Screen { get; private set; }

        /// <summary>
        /// The server setting: BRIBETO_SERVER, else the server stand-in started here.
        /// </summary>
        public static Uri ServerAddress()
        {
            var setting = Environment.GetEnvironmentVariable("BRIBETO_SERVER");
            return string.IsNullOrEmpty(setting)
                ? SchoolServer.StartAsync().GetAwaiter().GetResult()
                : new Uri(setting.TrimEnd('/') + "/");
        }

        /// <summary>
        /// Does what LoadApplication and MainActivity do: the app made current and started, then
        /// its first registration.
        /// </summary>
        public static Screen Start(Uri server)
        {
            HostPlatform.Init();
            HostServices.Register(server);
            HostPlatform.Loop.Invoke(() =>
            {
                Screen = new Screen();
                App = new App();
                Application.SetCurrentApplication(App);
                App.SendStart();
                Screen.Render();
                App.Instance.InvokeInitialAppReg();
            }).Wait();
            HostPlatform.Loop.WaitIdle();
            return Screen;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = HostApp.ServerAddress();
            Console.WriteLine($"Server: {server}");
            var screen = HostApp.Start(server);
            Print(screen);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                Console.WriteLine($"> {line}");
                string error = null;
                HostPlatform.Loop.Invoke(() => error = screen.Execute(line)).Wait();
                if (error != null)
                {
                    Console.WriteLine(error);
                }
                if (line.Trim().Equals("resume", StringComparison.OrdinalIgnoreCase))
                {
                    Thread.Sleep(5500);
                }
                HostPlatform.Loop.WaitIdle();
                Print(screen);
            }
            return 0;
        }

        static void Print(Screen screen)
        {
            string text = null;
            try
            {
                HostPlatform.Loop.Invoke(() => text = screen.Render()).Wait();
            }
            catch (Exception ex)
            {
                text = "Cannot draw the screen: " + ex.GetBaseException() + "\n";
            }
            Console.WriteLine("----------------------------------------");
            Console.Write(text);
            Console.WriteLine("----------------------------------------");
        }
    }
}
