// Stand-in for AndroidX notifications, Firebase messaging and the push hub (WindowsAzure.Messaging)
// as TrainingProgramPRO's Android head calls them.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using PhoneStandIn;

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public void CreateNotificationChannel(NotificationChannel channel) => Phone.Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification) => Phone.Notify(id, notification);
    }

    public static class NotificationCompat
    {
        public const int VisibilityPrivate = 0;

        public class Builder
        {
            readonly Notification notification = new Notification();
            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            /// <summary>
            /// The vibration pattern, sound and visibility are dropped, so none of them can be seen
            /// on the built notification; AndroidX stores each of them on the notification.
            /// </summary>
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetVisibility(int visibility) => this;
            public Notification Build() => notification;
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(string from, IDictionary<string, string> data) { From = from; Data = data; }
        public string From { get; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        public string RegistrationId { get; internal set; }
        public string PNSHandle { get; internal set; }
        public string[] Tags { get; internal set; }
    }

    // The hub keeps each device's registration with its tags, as the service would.
    public class NotificationHub
    {
        public static readonly Dictionary<string, Registration> Registrations = new Dictionary<string, Registration>();

        /// <summary>
        /// The constructor only checks that both strings are non-empty. The connection string is
        /// not parsed and no service is reached, so Register never fails for network or credential
        /// reasons, as the real hub can.
        /// </summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (string.IsNullOrEmpty(notificationHubPath) || string.IsNullOrEmpty(connectionString))
                throw new ArgumentException("The hub needs a path and a connection string.");
        }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle))
                throw new ArgumentException("No device handle to register.", nameof(pnsHandle));
            lock (Registrations)
            {
                var registration = new Registration { RegistrationId = "reg-" + pnsHandle, PNSHandle = pnsHandle, Tags = tags ?? new string[0] };
                Registrations[pnsHandle] = registration;
                Console.WriteLine($"[push hub] registered {pnsHandle} tags: {string.Join(", ", registration.Tags)}");
                return registration;
            }
        }

        public void UnregisterAll(string pnsHandle)
        {
            lock (Registrations)
                Registrations.Remove(pnsHandle ?? "");
            Console.WriteLine($"[push hub] unregistered {pnsHandle}");
        }
    }
}
