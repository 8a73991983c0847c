/*
 * Event types built on ReactiveObject for in-app messaging; MsgManager, for one, listens for
 * UserChangedEvent on MessageBus. Most carry no data, so their type alone is the signal. PushEvent
 * also splits an incoming notification text into a title and a body.
 */
using System;
using System.Text.RegularExpressions;
using ReactiveUI;

namespace Bribeto.Shared.Events
{
    /// <summary>
    /// Received incoming push notification. APNS/FCM
    /// </summary>
    public class PushEvent : ReactiveObject
    {
        public uint Sid { get; set; }  // used for loading targeted screen
        public string Message { get; set; }
        public string Title { get; set; }
        public uint? ChatId { get; set; } // used for client routing

        /// <summary>
        /// Group 1 is the text inside [..] or &lt;..&gt;, and either opener may pair with either
        /// closer. Group 2 is the rest after optional spaces. The pattern is not anchored, so any
        /// text before the bracket is dropped.
        /// </summary>
        protected readonly Regex regex = new Regex(@"[\[<]([^>\]]+)[\]>]\s*(.*)");

        public PushEvent() : base()
        {
        }
        /// <summary>
        /// A title other than "" is kept, and the message is used as is. Only an empty title
        /// triggers parsing: "[Pool] Closed today" gives Title "Pool" and Message "Closed today",
        /// while "Closed today" gives Title "Notification". A null msg with an empty title throws
        /// inside Match.
        /// </summary>
        public PushEvent(string msg, string title = "")
        {
            if (title != "") {
                Title = title;
                Message = msg;
            }
            else {
                var match = regex.Match(msg);
                if (match.Success == true)
                {
                    Title = match.Groups[1].Value;
                    Message = match.Groups[2].Value;
                }
                else
                {
                    Title = "Notification";
                    Message = msg;
                }
            }
        }
    }


    /// <summary>
    /// Be open to receiving the message
    /// </summary>
    public class OpenNewsEvent : ReactiveObject {
        public Int64 MsgId { get; set; }
    }

    public class ResumeEvent : ReactiveObject
    {
    }
    public class AlertEvent : ReactiveObject
    {
        public string Alert { get; set; }
        public string Title { get; set; }
    }
    public class PushNotificationRegistrationEvent : ReactiveObject
    {
        public string DeviceToken { get; set; }

        public PushNotificationRegistrationEvent()
        {
        }
        public PushNotificationRegistrationEvent(string deviceToken)
        {
            DeviceToken = deviceToken;
        }
    }

    public class UserChangedEvent : ReactiveObject
    {
    }

    public class UserActivityAddChangeEvent : ReactiveObject
    {
    }

    public class NavigateEvent : ReactiveObject
    {
        public MenuType MenuType { get; set; }
    }
    public class InactivityTimeoutEvent : ReactiveObject
    {
    }
    public class SubscribedRefreshedEvent : ReactiveObject
    {
    }
    public class SubscribeFailEvent : ReactiveObject
    {
    }
    public class BrandChangeEvent : ReactiveObject
    {
    }
}
