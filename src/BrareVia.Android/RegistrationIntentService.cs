/*
 * Handles the intent started on token refresh. On the IntentService worker thread it reads the
 * current Firebase instance ID token, logs it and queues it for sending to the server, and it logs
 * any failure.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Util;
using System;
using Firebase.Iid;

namespace BrareVia.Droid
{
    [Service(Exported = false)]
    internal class RegistrationIntentService : IntentService
    {
        static readonly string[] Topics = { "global" };

        /// <summary>
        /// The base constructor argument names the worker thread that IntentService uses.
        /// </summary>
        public RegistrationIntentService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                // The lock covers only reading, logging and queueing the token, because
                // SendRegistrationToServer returns before the request runs.
                lock (this)
                {
                    // Get the Instance ID
                    String gcmToken = FirebaseInstanceId.Instance.Token;
                    GlobalClass.DebugData("RegistrationIntentService - Firebase Registration Token: " + gcmToken);
                    // Send token to server
                    GlobalClassA.SendRegistrationToServer(gcmToken);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("RegistrationIntentService - Failed to get a registration token - " + ex.Message);
            }
        }
    }
}
