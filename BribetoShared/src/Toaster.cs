using System;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// A short message shown over the app without blocking it. The platform shows each toast sent
    /// under ToastSignalName.
    /// </summary>
    public class Toaster
    {
        public const string ToastSignalName = "Bribeto.Toast";

        public string Title { get; protected set; }
        public string Description { get; protected set; }

        public void Notify(string title, string description, TimeSpan? duration = null, Action onTap = null, bool isDismissable = true)
        {
            Title = title;
            Description = description;
            Console.WriteLine($"Toast: {title}: {description}");
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, ToastSignalName));
        }
    }

    public class AppRegException : Exception
    {
        public AppRegException(string message) : base(message)
        {
        }
    }
}
