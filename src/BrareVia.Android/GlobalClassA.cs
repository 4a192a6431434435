/*
 * Sends this device's push token to the server and, if the server answers with status "OK", stores
 * the token and "Android" in the application's persisted properties. SendRegistrationToServer
 * hands the work to a thread-pool item and returns at once. SendRegistrationToServerT performs the
 * request and writes any failure to the debug log.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System;

namespace BrareVia.Droid
{
    
    internal class GlobalClassA
    {
               

        public static void SendRegistrationToServer(string token)
        {
            System.Threading.ThreadPool.QueueUserWorkItem((object o) =>
            {
                SendRegistrationToServerT(token);
            });
        }

        static async void SendRegistrationToServerT(string token)
        {
            try
            {
                // While GlobalClass.instId is empty no request is made, so the token is not stored
                // either.
                if (GlobalClass.instId != "")
                {
                    // Get the response
                    JToken joResponse = await DataService.GetDataFromService(GlobalClass.brareViaDomain + "/api/setAndroidRegId.php?gcmId=" + token + "&instId="
                        + GlobalClass.instId + "&staffId=" + GlobalClass.staffId).ConfigureAwait(false);
                    string status = joResponse["status"].ToString();
                    if (status == "OK")
                    {
                        Application.Current.Properties["token"] = token;
                        Application.Current.Properties["tokenType"] = "Android";
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("SendAndroidGcmIdT - Error:" + ex.Message);
            }
        }

    }
}
