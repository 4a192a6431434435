/*
 * Hosts the Xamarin.Forms application on Android and turns messages from the shared code into
 * platform work. OnCreate subscribes to three MessagingCenter messages: one from Login sends the
 * Firebase token to the server, one from MyFirebaseMessagingService refreshes current calls
 * through the app's login page, and one from MainPage clears posted notifications. It then
 * initializes Forms, creates and loads the App, and initializes Firebase.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Support.Design.Widget;
using Xamarin.Forms.Platform.Android;
using AlertDialog = Android.App.AlertDialog;
using Android.Media;
using BrareVia.Droid;
using Android.Gms.Common;
using Android.Content;
using Xamarin.Forms;
using System;
using Firebase.Messaging;
using Firebase.Iid;
using Firebase;

namespace BrareVia.Droid
{
    [Activity(Label = "BrareVia", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        App _app;
    
        protected override void OnCreate(Bundle bundle)
        {

            // These layout resources must be set before base.OnCreate so the Forms activity
            // inflates the custom tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
            // Login - Check for device token
            MessagingCenter.Unsubscribe<Login>(this, "CheckForDeviceToken");
            // Each Subscribe is preceded by an Unsubscribe for this activity, so a recreated
            // activity replaces its handler instead of adding a second one that would run the same
            // work twice.
            MessagingCenter.Subscribe<Login>(this, "CheckForDeviceToken", (sender) =>
            {
                CheckForDeviceToken();
            });

            // Login - Get Current Calls
            MessagingCenter.Unsubscribe<MyFirebaseMessagingService>(this, "GetCurrentCalls");
            // _app is assigned further down in OnCreate; the handler reads it when the message
            // arrives, not at subscription time.
            MessagingCenter.Subscribe<MyFirebaseMessagingService>(this, "GetCurrentCalls", (sender) =>
           {
               _app.login.GetCurrentCalls();
           });

            // Main - Clear Android Notifications
            MessagingCenter.Unsubscribe<MainPage>(this, "ClearAndroidNotifications");
            MessagingCenter.Subscribe<MainPage>(this, "ClearAndroidNotifications", (sender) =>
            {
                ClearAndroidNotifications();
            });

            Xamarin.Forms.Forms.Init(this, bundle);
            _app = new App();
            LoadApplication(_app);
            FirebaseApp.InitializeApp(this);
        }

        private void CheckForDeviceToken()
        {
            if (IsPlayServicesAvailable() == true)
            {
                // Token is created in RegistrationIntentService.cs during Registration Refreshed
                // The Gcm token is refreshed every so often
                // Send token to server
                try
                {
                    // The token is read from the Firebase instance ID at call time. The send
                    // itself runs on a pool thread, so this catch covers only reading the token
                    // and queueing the work.
                    GlobalClassA.SendRegistrationToServer(FirebaseInstanceId.Instance.Token);
                }
                catch (Exception ex)
                {
                    GlobalClass.DebugData("MainActivity.CheckForDeviceToken - Error:" + ex.Message);
                }
            }
        }

        public bool IsPlayServicesAvailable()
        {
            bool isSupported = false;
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            string msg = "";
            // Returns true only for ConnectionResult.Success. A user-resolvable error logs its
            // error string, and any other code logs that the device is not supported.
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    msg = "IsPlayServicesAvailable - " + GoogleApiAvailability.Instance.GetErrorString(resultCode);
                }
                else
                {
                    msg = "IsPlayServicesAvailable - this device is not supported";
                }
            }
            else
            {
                msg = "IsPlayServicesAvailable - Google Play Services is available.";
                isSupported = true;
            }
            System.Console.WriteLine(msg);
            return isSupported;
        }


        public void ClearAndroidNotifications()
        {
            try
            {
                var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
                // Cancels every notification this app has posted; any error, including a null
                // manager, is ignored.
                notificationManager.CancelAll();
            }
            catch { }
        }
    }
}
