// Stand-in for Mono.Android: the activity, services, intents and notifications that BrareVia's Android
// head uses. Notifications go into the device's shade; nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Imitates the Android classes the app's Android head calls, keeping notifications as lines of
    /// text in a shared shade instead of showing them.
    /// </summary>
    public class Context
    {
        public const string NotificationService = "notification";

        // The folder where this device keeps its files (set by the device).
        public static string DeviceDir = "device";

        /// <summary>
        /// Read from AndroidManifest.xml beside the program, where Android reports the installed
        /// package's name.
        /// </summary>
        public string PackageName => (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root.Attribute("package");

        /// <summary>
        /// Only the notification name gives a service here; Android returns a manager for each
        /// system service name it defines.
        /// </summary>
        public object GetSystemService(string name) => name == NotificationService ? NotificationManager.Instance : null;

        // Starts the service; an IntentService handles the intent off the main thread.
        public void StartService(Intent intent)
        {
            // Each call makes a new service and runs OnCreate, where Android reuses a running one;
            // an IntentService here handles each intent on its own task, not one after another on
            // a single worker.
            var service = (Service)Activator.CreateInstance(intent.Component, true);
            service.OnCreate();
            if (service is IntentService handler)
                Task.Run(() => handler.Handle(intent));
        }
    }

    public class Intent
    {
        public Intent(Context context, Type type) => Component = type;

        public Type Component { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { Lollipop = 21, O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.App
{
    using Android.Content;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
    }

    public class Service : Context
    {
        public virtual void OnCreate() { }
    }

    public abstract class IntentService : Service
    {
        protected IntentService(string name) { }

        protected abstract void OnHandleIntent(Intent intent);

        internal void Handle(Intent intent) => OnHandleIntent(intent);
    }

    public class AlertDialog { }

    public enum NotificationImportance { Max = 5 }
    public enum NotificationVisibility { Public = 1 }
    public enum PendingIntentFlags { CancelCurrent = 268435456 }

    public class PendingIntent
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) => Id = id;

        public string Id { get; }
        public string Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public Net.Uri Sound { get; private set; }

        public void EnableVibration(bool enable) { }
        public void EnableLights(bool enable) { }
        public void SetSound(Net.Uri sound, Media.AudioAttributes attributes) => Sound = sound;
    }

    public class Notification
    {
        public string ChannelId, Title, Text;
    }

    // The device's shade: each notification shown with its channel, the channel's sound, title and text.
    public class NotificationManager
    {
        public static readonly NotificationManager Instance = new NotificationManager();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly List<string> shade = new List<string>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (shade) channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            // The id is ignored, so a repeated id adds a line rather than replacing the
            // notification as Android does.
            lock (shade)
                shade.Add(notification.ChannelId + " (" + (channels.TryGetValue(notification.ChannelId, out var channel) ? channel.Sound : null) + ") "
                    + notification.Title + ": " + notification.Text);
        }

        public void CancelAll()
        {
            lock (shade) shade.Clear();
        }

        public List<string> Shade()
        {
            lock (shade) return shade.ToList();
        }
    }
}

namespace Android.Support.V4.App
{
    using Android.App;
    using Android.Content;

    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) => notification.ChannelId = channelId;

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetStyle(BigTextStyle style) => this;
            public Builder SetCategory(string category) => this;
            public Notification Build() => notification;
        }

        public class BigTextStyle
        {
            public BigTextStyle BigText(string text) => this;
        }
    }
}

namespace Android.Media
{
    public enum AudioContentType { Music = 2 }
    public enum Stream { Notification = 5 }
    public enum AudioUsageKind { NotificationRingtone = 6 }

    public class AudioAttributes
    {
        public class Builder
        {
            public Builder SetContentType(AudioContentType type) => this;
            public Builder SetLegacyStreamType(Stream stream) => this;
            public Builder SetUsage(AudioUsageKind usage) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string uri;

        Uri(string uri) => this.uri = uri;

        public static Uri Parse(string uri) => new Uri(uri);

        public override string ToString() => uri;
    }
}

namespace Android.Widget { public class Toast { } }
namespace Android.Util { public class Log { } }
namespace Android.Support.Design.Widget { public class TabLayout { } }
