/*
 * Firebase Cloud Messaging service that passes new registration tokens and incoming data messages
 * to the ReactiveUI MessageBus and shows them as Android notifications. OnMessageReceived acts
 * only on data payloads that have a "message" key. It builds and publishes a PushEvent, posts a
 * notification when the text is non-empty, and can set a launcher badge count. SendNotification
 * builds a pending intent to MainActivity that carries every data entry as an extra, and picks a
 * sound or silent channel. ClearAll cancels all notifications this app has posted.
 */
using System;
using System.Collections.Generic;

using Android.Util;

using Firebase.Messaging;

using Bribeto.Shared.Events;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;

using ReactiveUI;
using Android.App;
using Android.OS;
using Xamarin.Forms;

namespace AllaNor.Droid
{
    [Service(Name = "com.bribeto.MyFirebaseMessagingService", Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]

    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        // Log tag used for the sender debug line.
        private const string TAG = "com.bribeto.zalvetix.firebase";

        public static void ClearAll(Context context)
        {
            // Clear any existing notifications on user's stack.
            NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(context);
            notificationManagerCompat.CancelAll();
        }

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            System.Console.WriteLine("MyFirebaseMessagingService.OnNewToken");
            // The new token goes out on the message bus as a PushNotificationRegistrationEvent.
            MessageBus.Current.SendMessage(new PushNotificationRegistrationEvent(token));
        }

        // Firebase server will call this handler when push data is received.
        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);

            // Falls back to a fixed title when the payload has none.
            string title = message.Data.ContainsKey("title") ? message.Data["title"] : "ZALVETIX Ravens";

            // Payloads without "message" are ignored entirely, badge included.
            if (message.Data.ContainsKey("message"))
            {
                string msg = message.Data["message"];
                // uint.Parse throws on a non-numeric or negative sid or chatid, and nothing here
                // catches it.
                PushEvent push = new PushEvent
                {
                    Title = title,
                    Message = msg,
                    Sid = message.Data.ContainsKey("sid") ? uint.Parse(message.Data["sid"]) : 0,
                    ChatId = message.Data.ContainsKey("chatid") ? (uint?)uint.Parse(message.Data["chatid"]) : null,
                };

                // Published before the empty-text check, so subscribers also receive pushes that
                // show no notification.
                MessageBus.Current.SendMessage(push);

                // With empty text, no notification is shown, but the badge below still applies.
                if (msg != "")
                {
                    bool sound = message.Data.ContainsKey("sound") && (message.Data["sound"] == "true");
                    // Example: chatid "42" and sid "7" give id 42; no chatid and sid "7" gives 7;
                    // neither gives 0. Android replaces an earlier notification that has the same
                    // id.
                    uint badge = push.ChatId ?? push.Sid; // Send chat id if valid else menu ID
                    SendNotification((int)badge, msg, title, sound, message.Data);
                }
                // Optional Badging
                if (message.Data.ContainsKey("badge"))
                {
                    try
                    {
                        // Errors from parsing the count or from the badger are caught and logged.
                        XamarinShortcutBadger.ShortcutBadger.ApplyCount(this, int.Parse(message.Data["badge"]));
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.GetBaseException().Message);
                    }
                }
            }
        }

        void SendNotification(int msgId, string msg, string title, bool sound, IDictionary<string, string> data)
        {
            Resources res = BaseContext.Resources;

            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            foreach (string key in data.Keys)
            {
                // Every payload entry becomes a string extra for MainActivity to read.
                intent.PutExtra(key, data[key]);
            }
            // OneShot makes the intent usable once; UpdateCurrent replaces the extras of an
            // existing matching PendingIntent.
            PendingIntentFlags flags = PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // From Android 12 on, a pending intent must state its mutability.
                flags |= PendingIntentFlags.Immutable;
            }
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, flags);

            // On Android 8 and later, the channel rather than the builder decides sound and
            // importance.
            string channelId = (sound) ? MainActivity.CHANNEL_NOTIFYSOUND_ID : MainActivity.CHANNEL_NOTIFY_ID;
            var notificationBuilder = new NotificationCompat.Builder(this, channelId)
                .SetSmallIcon(Resource.Drawable.notify_icon)
                .SetColor(ContextCompat.GetColor(this, Resource.Color.notify_color))
                .SetLargeIcon(BitmapFactory.DecodeResource(res, Resource.Drawable.NotifyLogo))
                .SetContentTitle(title)
                .SetTicker(title)
                .SetContentText(msg)
                .SetVisibility((int)NotificationVisibility.Public)
                .SetAutoCancel(true)    // Remove From List When Clicked On
                .SetPriority((sound) ? (int)NotificationPriority.High : (int)NotificationPriority.Low)
                .SetContentIntent(pendingIntent);

            if (sound)
            {
                var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                // Uses the device's default notification sound.
                notificationBuilder.SetSound(defaultSoundUri);
            }

            // Now build message and let it be displayed.
            var notificationManager = NotificationManager.FromContext(this);
            // msgId is the id from OnMessageReceived, so later pushes for the same chat or menu
            // replace earlier ones.
            notificationManager.Notify(msgId, notificationBuilder.Build());
        }
    }
}
