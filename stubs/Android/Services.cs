// Stand-in for Firebase, Google Play services and Xamarin.Forms' Android platform on the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Firebase
{
    /// <summary>
    /// Imitates Firebase, Google Play services and Xamarin.Forms' Android start.
    /// </summary>
    public class FirebaseApp
    {
        public static FirebaseApp InitializeApp(Context context) => new FirebaseApp();
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data) => Data = data;

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }

    // This device's token, kept in the device's folder across starts.
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        static string TokenPath => Path.Combine(Context.DeviceDir, "firebase-token");

        public string Token
        {
            get
            {
                if (!File.Exists(TokenPath))
                    File.WriteAllText(TokenPath, "fcm-" + Guid.NewGuid().ToString("N"));
                return File.ReadAllText(TokenPath);
            }
        }

        public void DeleteInstanceId() => File.Delete(TokenPath);
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Fixed answers: Play services always report Success, and no error is user-resolvable.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => false;
        public string GetErrorString(int errorCode) => "error " + errorCode;
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        // The platform's start on the main thread: Properties kept in the device's folder, and
        // continuations of the main thread run on its queue.
        public static void Init(Context activity, Bundle bundle)
        {
            Internals.Host.PropertiesPath = Path.Combine(Context.DeviceDir, "properties");
            SynchronizationContext.SetSynchronizationContext(new Internals.Host.MainThreadContext());
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Empty here, where Xamarin.Forms would load the application and show its main page.
        /// </summary>
        protected void LoadApplication(Application application) { }
    }
}
