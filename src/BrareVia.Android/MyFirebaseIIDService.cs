/*
 * When Firebase reports a refreshed instance ID token, starts RegistrationIntentService, which
 * reads the new token and sends it to the server.
 */
using Android.App;
using Android.Content;
using Firebase.Iid;

namespace BrareVia.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {

        public override void OnTokenRefresh()
        {
            Intent intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
            
        }
    }
}
