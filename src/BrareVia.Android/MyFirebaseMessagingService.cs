/*
 * Receives Firebase push messages, shows them as Android notifications and asks the app to refresh
 * current calls. OnCreate registers three notification channels on Android O and later, each with
 * its own bundled sound. OnMessageReceived takes the "message" and "sound" data entries and passes
 * them to DisplayNotification, which picks the channel from the sound value. After each message a
 * "GetCurrentCalls" MessagingCenter message is sent, and MainActivity turns it into a call
 * refresh.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using Android.Support.V4.App;
using Android.Media;
using Android.Net;


namespace BrareVia.Droid
{
	[Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class MyFirebaseMessagingService : FirebaseMessagingService
	{
        public override void OnCreate()
        {
            base.OnCreate();

            // NotificationChannel exists only from API 26, so channels are created only there.
            // Each Create method catches its own errors, so one failing does not stop the others.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                CreateNotificationChannel_HIGH();
                CreateNotificationChannel_MEDIUM();
                CreateNotificationChannel_LOW();
            }
        }

		// Notification Channel ID is ignored for Android 7.1.1 (API level 25) 
		// and lower. 
		private static readonly string CHANNEL_ID_HIGH = "BrareVia_HIGH";
		// DisplayNotification chooses among these three ids, and they must match the ids passed to
		// the NotificationChannel constructors in the Create methods.
		private static readonly string CHANNEL_ID_MEDIUM = "BrareVia_MEDIUM";
        private static readonly string CHANNEL_ID_LOW = "BrareVia_LOW";

        /// <summary>
        /// Called when message is received.
        /// </summary>
        /// <param name="message">Message.</param>
        public override void OnMessageReceived(RemoteMessage message)
		{
            try
            {
                // Only the "message" and "sound" entries of the data payload are used; other keys
                // are ignored, and a missing key leaves its variable empty.
                IDictionary<string, string> d = message.Data;
                String tsMsg = "";
                String tsSound = "";
                foreach (KeyValuePair<string,string>kvp in d)
                {
                    try
                    {                       
                        if (kvp.Key == "message")
                        {
                            tsMsg = kvp.Value;
                        }
                        else if (kvp.Key == "sound")
                        {
                            tsSound = kvp.Value;          
                        }                      
                    }
                    catch { }
                }
                // With no message text no notification is shown, but the refresh below is still
                // requested. For example, data holding only "sound":"low" posts nothing yet still
                // sends GetCurrentCalls.
                if (tsMsg != "")
                {
                    DisplayNotification("BrareVia", tsMsg, tsSound);
                }
                // Sent for every message that gets this far, with or without a notification;
                // MainActivity handles it by calling the login page's GetCurrentCalls.
                Xamarin.Forms.MessagingCenter.Send(this, "GetCurrentCalls");
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("OnMessageReceived - Error:" + ex.Message);
            }
        }

        

        

        private void CreateNotificationChannel_HIGH()
        {
            try
            {
                String channelName = "BrareVia_Channel_HIGH";
                String channelNameDesc = "Channel to display an BrareVia HIGH Call";
                // All three channels use NotificationImportance.Max and public lock-screen
                // visibility. They differ only in id, name, description and sound.
                NotificationChannel channel = new NotificationChannel(CHANNEL_ID_HIGH,
                     channelName, NotificationImportance.Max)
                { Description = channelNameDesc, LockscreenVisibility = NotificationVisibility.Public };
                channel.EnableVibration(true);
                channel.EnableLights(true);
                var sound = "android.resource://" + PackageName + "/";
                sound += Resource.Raw.brarevia_high_notify.ToString();
                AudioAttributes attributes = new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Music).SetLegacyStreamType(Android.Media.Stream.Notification)
                        .SetUsage(AudioUsageKind.NotificationRingtone).Build();
                channel.SetSound(Android.Net.Uri.Parse(sound), attributes);
                var notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            } 
            catch (Exception ex)
            {
                System.Console.WriteLine("CreateNotificationChannel_HIGH - Error:" + ex.Message);
            }
        }


        // Same steps as CreateNotificationChannel_HIGH, using the MEDIUM id, name and description
        // and the brarevia_med_notify sound.
        private void CreateNotificationChannel_MEDIUM()
        {
            try
            {
                String channelName = "BrareVia_Channel_MEDIUM";
                String channelNameDesc = "Channel to display an BrareVia MEDIUM Call";
                NotificationChannel channel = new NotificationChannel(CHANNEL_ID_MEDIUM,
                    channelName, NotificationImportance.Max)
                { Description = channelNameDesc, LockscreenVisibility = NotificationVisibility.Public };
                channel.EnableVibration(true);
                channel.EnableLights(true);
                var sound = "android.resource://" + PackageName + "/";
                sound += Resource.Raw.brarevia_med_notify.ToString();
                AudioAttributes attributes = new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Music).SetLegacyStreamType(Android.Media.Stream.Notification)
                        .SetUsage(AudioUsageKind.NotificationRingtone).Build();
                channel.SetSound(Android.Net.Uri.Parse(sound), attributes);
                var notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("CreateNotificationChannel_MEDIUM - Error:" + ex.Message);
            }
        }

        // Same steps as CreateNotificationChannel_HIGH, using the LOW id, name and description and
        // the brarevia_low_notify sound.
        private void CreateNotificationChannel_LOW()
        {
            try
            {
                String channelName = "BrareVia_Channel_LOW";
                String channelNameDesc = "Channel to display an BrareVia LOW Call";
                NotificationChannel channel = new NotificationChannel(CHANNEL_ID_LOW,
                    channelName, NotificationImportance.Max)
                { Description = channelNameDesc, LockscreenVisibility = NotificationVisibility.Public };
                channel.EnableVibration(true);
                channel.EnableLights(true);
                var sound = "android.resource://" + PackageName + "/";
                sound += Resource.Raw.brarevia_low_notify.ToString();
                AudioAttributes attributes = new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Music).SetLegacyStreamType(Android.Media.Stream.Notification)
                        .SetUsage(AudioUsageKind.NotificationRingtone).Build();
                channel.SetSound(Android.Net.Uri.Parse(sound), attributes);
                var notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("CreateNotificationChannel_LOW - Error:" + ex.Message);
            }
        }

        private void DisplayNotification(string title, string desc, string sound)
        {
            try
            {
                // Display a Notification if in the Background mode
                var intent = new Intent(this, typeof(MainActivity));
                // The request code is DateTime.Now.Millisecond, a value from 0 to 999.
                // CancelCurrent cancels any existing pending intent with the same code before the
                // new one is made.
                var pendingIntent = PendingIntent.GetActivity(this, DateTime.Now.Millisecond, intent, PendingIntentFlags.CancelCurrent);
        
                // "medium" selects the MEDIUM channel, "low" selects the LOW channel, and any
                // other value, including an empty sound, falls back to HIGH. For example, "Medium"
                // with a capital M goes to HIGH because the comparison is case-sensitive.
                string channelId = CHANNEL_ID_HIGH;
                if (sound == "medium")
                {
                    channelId = CHANNEL_ID_MEDIUM;
                }
                else if (sound == "low")
                {
                    channelId = CHANNEL_ID_LOW;
                }
               
                // Create Notification
                var notificationBuilder = new NotificationCompat.Builder(this, channelId)
                     .SetContentTitle(title)
                     .SetContentText(desc)
                     .SetSmallIcon(Resource.Drawable.notification_template_icon_bg)
                     .SetContentIntent(pendingIntent)
                     .SetAutoCancel(true);
                // BigTextStyle shows the full description when the notification is expanded,
                // instead of a single truncated line.
                var bigTextStyle = new NotificationCompat.BigTextStyle();
                bigTextStyle.BigText(desc);
                notificationBuilder.SetStyle(bigTextStyle);
                // The category is set only on Lollipop (API 21) and later. "call" marks the
                // notification as an incoming-call request for the system.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    notificationBuilder.SetCategory("call");
                }
                // Display Notification
                Notification notification = notificationBuilder.Build();
                var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                // The notification id is also the current millisecond (0 to 999). A notification
                // posted when that value matches an earlier one still shown replaces it instead of
                // adding another.
                notificationManager.Notify(DateTime.Now.Millisecond, notification);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("DisplayNotification - Error:" + ex.Message);
            }         
        }
    }
}
