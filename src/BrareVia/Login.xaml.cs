/*
 * Finds a master on the local network over UDP multicast, then logs staff in and out against it
 * over HTTP. StartUDPListener joins the multicast group and broadcasts "ALLM". HandleData and
 * MasterDataReceived take the sender of the first "MAST" reply as masterAddress and close the
 * socket. LoginDo refuses to log in until that address is set. A successful login stores the staff
 * details in GlobalClass and Application.Current.Properties, makes MainPage the root, and may
 * register an iOS push token with GlobalClass.brareViaDomain. LogoutDo logs the event, drops the
 * saved staff id, unregisters any saved token and makes this page the root again, which restarts
 * discovery.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sockets.Plugin;
using Sockets.Plugin.Abstractions;
using Newtonsoft.Json.Linq;
using System.Net;

namespace BrareVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        /// <summary>
        /// A new multicast client is created on each StartUDPListener call and disposed after the
        /// first master reply.
        /// </summary>
        UdpSocketMulticastClient receiver;
        /// <summary>
        /// Set by SetMainPage; GetCurrentCalls forwards to it only once it is non-null.
        /// </summary>
        public MainPage mainPage;

        /// <summary>
        /// An empty string means no master is known; it is filled with the remote address of the
        /// first MAST reply and reset to empty whenever discovery restarts.
        /// </summary>
        public string masterAddress = "";

        /// <summary>
        /// Set when a saved staff id exists, so OnAppearing opens MainPage directly. SetMainPage
        /// clears it, so a later appearance after logout shows the login form instead.
        /// </summary>
        bool skipLogin = false;

        public Login()
        {
            InitializeComponent();

            // Only staffId is checked. If staffName is missing or not a string, the `as` cast
            // leaves it null.
            if (Application.Current.Properties.ContainsKey("staffId"))
            {
                GlobalClass.staffId = Application.Current.Properties["staffId"] as string;
                GlobalClass.staffName = Application.Current.Properties["staffName"] as string;
                skipLogin = true;
            }
            else
            {
                // The code entry and button are made visible here only when no staff id was saved.
                txtLoginCode.IsVisible = true;                
                cmdLogin.IsVisible = true;
            }           
        }

        async void SetMainPage()
        {
            // Cleared first so that returning to this page later does not jump straight back to
            // MainPage.
            skipLogin = false;

            try
            {                
                mainPage = new MainPage(this);

                NavigationPage navigationPage = new NavigationPage(mainPage);
                // Hides the bar on the root page, which is the MainPage just wrapped.
                NavigationPage.SetHasNavigationBar(navigationPage.CurrentPage, false);
                Application.Current.MainPage = navigationPage;
                await Navigation.PopToRootAsync(true);              
            }
            catch (Exception eSPE)
            {
                GlobalClass.DebugData("Login.SetMainPage - Error:" + eSPE.Message);                
            }
        }

        protected override void OnAppearing()
        {
            // Discovery runs on every appearance, so each return to this page clears masterAddress
            // and searches again.
            StartUDPListener();

            if (skipLogin)
            {
                // SetMainPage is async void, so OnAppearing returns without waiting for the page
                // swap.
                SetMainPage();
            }
        }

        public void GetCurrentCalls()
        {
            try
            {
                if (mainPage != null)
                {
                    mainPage.GetCurrentCalls();
                }
            }
            catch (Exception eGGCF)
            {
                GlobalClass.DebugData("Login.GetCurrentCalls - Error:" + eGGCF.Message);
            }
        }
        
        private void cmdLogin_Click(object sender, EventArgs e)
        {
            LoginDo();
        }

        void LoginDo()
        {
            if (masterAddress == "")
            {
                // The alert is not awaited. Discovery is restarted at once so that a later tap can
                // succeed.
                DisplayAlert("BrareVia", "An BrareVia Master could not be found on the local network that you are currently connected to.\n\nPlease make sure your Wi-Fi connection is connected to the same local network that an BrareVia Master is on.", "OK");
                StartUDPListener();
                return;
            }
            
            string staffCode = "";
                        
            try
            {
                if (txtLoginCode.Text != null)
                {
                    // Spaces are stripped, so "12 34" becomes "1234". Null text leaves the code as
                    // "".
                    staffCode = txtLoginCode.Text.Replace(" ", "");
                }
            }
            catch { }
            

            LoginDoT(staffCode);
        }

        async void LoginDoT(string staffCode)
        {
            // IsBusy stays true across the await and is cleared after it, whether or not the
            // request failed.
            IsBusy = true;

            try
            {                
                // Cleared before the request, so a rejected or failed login leaves no stale
                // identity.
                GlobalClass.staffId = "";
                GlobalClass.staffName = "";

                string url = "http://" + masterAddress + "/api/staffLogin/" + staffCode;

                JContainer results = await DataService.GetDataFromService(url).ConfigureAwait(true);                    

                // The reply is handled on the UI thread because it may show an alert or replace
                // the root page.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // On "OK", the "message" field holds the staff id. On any other status it
                    // holds the text shown to the user.
                    if (results["status"].ToString() == "OK")
                    {
                        GlobalClass.staffId = results["message"].ToString();
                        GlobalClass.staffName = results["staffName"].ToString();
                        GlobalClass.instId = results["installationId"].ToString();

                        // Starts the page swap without waiting, so the properties below are
                        // written while it runs.
                        SetMainPage();                        

                        Application.Current.Properties["staffCode"] = staffCode;
                        Application.Current.Properties["staffId"] = GlobalClass.staffId;
                        Application.Current.Properties["staffName"] = GlobalClass.staffName;
                        // Empty token fields make CheckToRemoveToken skip unregistering until a
                        // new token is saved.
                        Application.Current.Properties["token"] = "";
                        Application.Current.Properties["tokenType"] = "";

                        CheckForDeviceToken();
                    }
                    else
                    {
                        DisplayAlert("BrareVia", results["message"].ToString(), "OK");                        
                    }                   
                });
            }
            catch (Exception eLGD)
            {
                GlobalClass.DebugData("Login.LoginDoT - Error:" + eLGD.Message);
            }

            IsBusy = false;            
        }

        void CheckForDeviceToken()
        {
            try
            {
                // Published to any MessagingCenter subscriber for Login messages; exceptions are
                // swallowed.
                MessagingCenter.Send<Login>(this, "CheckForDeviceToken");
            }
            catch { }
        }

        /// <summary>
        /// Starts the async send and returns at once.
        /// </summary>
        public void SendiOSDeviceToken(string token)
        {
            SendiOSDeviceTokenT(token);
        }

        async void SendiOSDeviceTokenT(string token)
        {
            IsBusy = true;

            try
            {
                string encToken = WebUtility.UrlEncode(token);
                // The token is URL-encoded to fit the query string; the installation and staff ids
                // from the last login are appended as they are.
                string url = GlobalClass.brareViaDomain + "/api/setIOSToken.php?token=" + encToken + "&instId=" + GlobalClass.instId + "&staffId=" + GlobalClass.staffId;


                JContainer results = await DataService.GetDataFromService(url).ConfigureAwait(true);

                // The token and the type "iOS" are saved only on an "OK" reply. CheckToRemoveToken
                // reads them back at logout.
                if (results["status"].ToString() == "OK")
                {
                    Application.Current.Properties["token"] = token;
                    Application.Current.Properties["tokenType"] = "iOS";
                }
            }
            catch (Exception eSDT)
            {
                GlobalClass.DebugData("Login.SendiOSDeviceTokenT - Error:" + eSDT.Message);
            }

            IsBusy = false;
        }

        public void LogoutDo()
        {
            IsBusy = true;

            try
            {
                
                txtLoginCode.Text = "";
                txtLoginCode.IsVisible = true;
                cmdLogin.IsVisible = true;

                
                // Sent before staffId is removed from Properties, so the event carries the staff
                // id of the session that is ending. It is not awaited.
                LogEventT("LOGO", GlobalClass.staffId, "");

                // Only staffId is removed; that alone stops the constructor from skipping login
                // next time. staffName, staffCode and token entries remain.
                Application.Current.Properties.Remove("staffId");



                //remove device token if it exists
                CheckToRemoveToken();

                //return to the login screen
                SetLoginPage();               
            }
            catch (Exception eLGD)
            {
                GlobalClass.DebugData("Login.LogoutDoT - Error:" + eLGD.Message);
            }

            IsBusy = false;
        }

        async public void LogEventT(string logType, string data, string callId)
        {
            IsBusy = true;

            try
            {
                // Each value becomes a path segment. For type LOGO, staff id 7 and an empty call
                // id, the path is /api/logEvent/LOGO/7/.
                string url = "http://" + masterAddress + "/api/logEvent/" + logType + "/" + data + "/" + callId;
                JContainer results = await DataService.GetDataFromService(url).ConfigureAwait(true);

                // The reply status is read but nothing depends on it.
                if (results["status"].ToString() == "OK")
                {

                }
            }
            catch (Exception eLET)
            {
                GlobalClass.DebugData("LogEventT - Error:" + eLET.Message);
            }

            IsBusy = false;
        }

        

        void CheckToRemoveToken()
        {
            try
            {
                // The token entry is set to "" at login and replaced only after a successful
                // registration, so only a registered token gets removed.
                if (Application.Current.Properties.ContainsKey("token"))
                {
                    string token = Application.Current.Properties["token"] as string;
                    string tokenType = Application.Current.Properties["tokenType"] as string;

                    if (token != "")
                    {
                        RemoveDeviceToken(token, tokenType);
                    }
                }
            }
            catch { }
        }

        void RemoveDeviceToken(string token, string type)
        {
            // Starts the async removal and returns without waiting.
            RemoveDeviceTokenT(token, type);
        }

        async void RemoveDeviceTokenT(string token, string type)
        {
            IsBusy = true;

            try
            {
                string url = GlobalClass.brareViaDomain + "/api/logoutDo.php";

                // The check ignores case: "iOS", "ios" and "i" use the removeToken parameter, and
                // any other type uses removeGcmId.
                if ((type.ToLower() == "ios") || (type.ToLower() == "i"))
                {
                    url = url + "?removeToken=" + token;
                }
                else
                {
                    url = url + "?removeGcmId=" + token;
                }

                JContainer results = await DataService.GetDataFromService(url).ConfigureAwait(true);

                if (results["status"].ToString() == "OK")
                {

                }
            }
            catch (Exception eLELT)
            {
                GlobalClass.DebugData("Login.RemoveDeviceTokenT - Error:" + eLELT.Message);
            }

            IsBusy = false;
        }
              

        public async void SetLoginPage()
        {
            try
            {
                // The same Login instance becomes the new root, so its fields and its OnAppearing
                // discovery run again.
                NavigationPage navigationPage = new NavigationPage(this);
                NavigationPage.SetHasNavigationBar(navigationPage.CurrentPage, false);
                Application.Current.MainPage = navigationPage;
                await Navigation.PopToRootAsync(true);              
            }
            catch (Exception eSLP)
            {
                GlobalClass.DebugData("Login.SetLoginPage - Error:" + eSLP.Message);
            }
        }

        async void StartUDPListener()
        {
            try
            {
                receiver = new UdpSocketMulticastClient();
                // Limits the multicast reach to 5 hops.
                receiver.TTL = 5;

                receiver.MessageReceived += (sender, args) =>
                {
                    // The whole datagram is decoded as UTF-8. Handling moves to the UI thread
                    // because it updates lblMaster.
                    string strData = System.Text.Encoding.UTF8.GetString(args.ByteData, 0, args.ByteData.Length);
                    Device.BeginInvokeOnMainThread(() => HandleData(strData, args.RemoteAddress));
                };

                // The group is joined before "ALLM" is sent, so replies that come back are already
                // received.
                await receiver.JoinMulticastGroupAsync(GlobalClass.multicastAddress, GlobalClass.multicastDataPort);

                // Resets any earlier master, so a restarted search starts from the "not found"
                // state.
                masterAddress = string.Empty;
                SetMasterLabel();

                SendUDPMessage("ALLM");
            }
            catch(Exception e)
            {
                GlobalClass.DebugData("Login.StartUDPListener - Error:" + e.Message);
            }
        }

        void HandleData(string strData, string remoteAddress)
        {
            GlobalClass.DebugData("HandleData - RECV - " + strData);

            try
            {
                string commandCode = "";
                string commandData = "";

                // The first four characters, uppercased, form the command, and the data starts at
                // index 5, past one separator character. "mast xyz" gives "MAST" and "xyz". A
                // 5-character message gives empty data.
                if (strData.Length >= 4)
                {
                    commandCode = strData.Substring(0, 4);
                    commandCode = commandCode.ToUpper();
                }
                if (strData.Length > 5)
                {
                    commandData = strData.Substring(5);
                }

                // Only MAST replies are handled; any other command is ignored.
                if (commandCode == "MAST")
                {
                    MasterDataReceived(commandData, remoteAddress);
                }

            }
            catch(Exception e)
            {
                GlobalClass.DebugData("Login.HandleData - Error " + e.Message);
            }
        }


        void MasterDataReceived(string data, string remoteAddress)
        {
            try
            {
                // Fields 1 to 3 are parsed. Fewer than four fields, or a non-integer in field 3,
                // throws before the address is recorded, so that reply is ignored.
                string[] bData = data.Split(GlobalClass.sepChar);

                string name = bData[1];
                string mastInstId = bData[2];
                int logoutStaff = Convert.ToInt32(bData[3]);

                // Only the first valid reply is used; later masters are ignored until discovery
                // restarts.
                if (masterAddress == "")
                {
                    masterAddress = remoteAddress;

                    SetMasterLabel();
                    GetCurrentCalls();

                    // Closing the socket after the first master ends discovery until
                    // StartUDPListener runs again.
                    CloseUDPListener();
                }
            }
            catch(Exception e)
            {
                GlobalClass.DebugData("MasterDataReceived - Error " + e.Message);
            }
        }

        async void SendUDPMessage(string command)
        {
            try
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(command);

                // Sent to the multicast group the receiver joined, which is where masters listen
                // for "ALLM".
                await receiver.SendMulticastAsync(data);

            }
            catch(Exception e)
            {
                GlobalClass.DebugData("Login.SendUDP - Error:" + e.Message);
            }
        }

        void CloseUDPListener()
        {
            try
            {
                receiver.DisconnectAsync();
                receiver.Dispose();
            }
            catch(Exception e)
            {
                GlobalClass.DebugData("Login.CloseUDPListener - Error:" + e.Message);
            }
        }

        void SetMasterLabel()
        {
            // Called with an empty address when discovery restarts and with the master's address
            // once one replies.
            if (masterAddress == "")
            {
                lblMaster.Text = "No BrareVia Master found on local network";
                lblMaster.TextColor = Color.FromHex("c0392b");
            }
            else
            {
                lblMaster.Text = "BrareVia Master found on local network";
                lblMaster.TextColor = Color.FromHex("27ae60");
            }
        }
    }
}
