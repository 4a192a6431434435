/*
 * Shows the staff member's active calls, the alerts and an info panel on one page, switching
 * between them with a tab bar of icons and labels. GetCurrentCallsT fetches the call list from the
 * master address, turns each entry into a CallViewModel and merges it into the calls collection
 * bound to lstCalls, matching by call id or by device. A 20-second timer refreshes the displayed
 * call times, and the close and tone-off actions change the page first and then send their request
 * to the server. callResidents keeps a label taken from the last call fetched, which CallResidents
 * hands to other pages.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrareVia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : global::Xamarin.Forms.ContentPage
	{
        /// <summary>
        /// Supplies masterAddress, which every request URL and the dashboard link are built from,
        /// and LogoutDo.
        /// </summary>
        public Login login;
        /// <summary>
        /// Kept in a field for the page's lifetime; its callback runs on a thread-pool thread, not
        /// the UI thread.
        /// </summary>
        private System.Threading.Timer tmrRefresh;
        /// <summary>
        /// Overwritten by every call processed in GetCurrentCallsT, so it holds the value from the
        /// last call in the latest response; it stays empty until a fetch returns calls.
        /// </summary>
        private string callResidents = "";
        /// <summary>
        /// Bound to lstCalls; each entry is keyed by CallId, which is "s" or "i" followed by the
        /// server id.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CallViewModel> calls { get; set; }
        /// <summary>
        /// Holds a single placeholder row, shown through lstNoCalls when there are no calls.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AlertViewModel> noCalls { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<AlertViewModel> alerts { get; set; }
        /// <summary>
        /// The collections are created before they are assigned as ItemsSource, so the lists bind
        /// to these same instances for the page's lifetime.
        /// </summary>
        public MainPage(Login login)
        {
            InitializeComponent();

            this.login = login;

            calls = new System.Collections.ObjectModel.ObservableCollection<CallViewModel>();
            noCalls = new System.Collections.ObjectModel.ObservableCollection<AlertViewModel>();
            alerts = new System.Collections.ObjectModel.ObservableCollection<AlertViewModel>();

            AppBuildVersion();
            // Added once here; it is never cleared, so lstNoCalls only needs to be shown or
            // hidden.
            noCalls.Add(new AlertViewModel { Text = "There are currently no Calls", Color = "#000000" });

            lstCalls.ItemsSource = calls;
            lstNoCalls.ItemsSource = noCalls;
            lstAlerts.ItemsSource = alerts;
            // Stays hidden until a fetch finds a call whose silenced field is empty.
            imgToneOff.IsVisible = false;

            // MenuBar Data
            imgCalls.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { OnCallsClicked(); }), });
            // The icon and the label of each tab both get a recognizer, so tapping either switches
            // the tab.
            lblCalls.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { OnCallsClicked(); }), });
            imgAlerts.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { OnAlertsClicked(); }), });
            lblAlerts.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { OnAlertsClicked(); }), });
            imgInfo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { OnInfoClicked(); }), });
            lblInfo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { OnInfoClicked(); }), });

            imgToneOff.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { ToneOff(); }), });

            // The first tick comes 20000 ms after construction, then one every 20000 ms.
            tmrRefresh = new System.Threading.Timer(RefreshTimes, this, 20000, 20000);

        }
        /// <summary>
        /// Copies DisplayTime into CallTime for each call so the bound rows show an updated time.
        /// Any exception is only logged, and the next tick tries again.
        /// </summary>
        private void RefreshTimes(object state)
        {
            try
            {
                foreach (CallViewModel call in calls)
                {
                    call.CallTime = call.DisplayTime;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("RefreshTimes - Error:" + ex.Message);
            }
        }
        /// <summary>
        /// Calls are reloaded every time the page appears; alerts are reloaded only if the alerts
        /// tab is the one showing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetCurrentCalls();
            if (lstAlerts.IsVisible == true)
            {
                GetAlerts();
            }
            MessagingCenter.Send(this, "ClearAndroidNotifications");
        }
        
        /// <summary>
        /// GetCurrentCallsT clears IsRefreshing on both call lists when it finishes.
        /// </summary>
        void OnCallsRefresh(object sender, EventArgs e)
        {
            GetCurrentCalls();
        }

        /// <summary>
        /// GetAlertsT clears lstAlerts.IsRefreshing when it finishes.
        /// </summary>
        void OnAlertsRefresh(object sender, EventArgs e)
        {
            GetAlerts();
        }

        /// <summary>
        /// lstCalls is shown even when it is empty; after the fetch, GetCurrentCallsT swaps it for
        /// lstNoCalls if there are zero calls, because the alerts and info views are hidden by
        /// then.
        /// </summary>
        void OnCallsClicked()
        {
            lstCalls.IsVisible = true;
            lstNoCalls.IsVisible = false;
            lstAlerts.IsVisible = false;
            slInfo.IsVisible = false;

            imgCalls.Source = "calls_blue";
            imgAlerts.Source = "alerts_gray";
            imgInfo.Source = "info_gray";

            lblCalls.TextColor = Color.FromHex("42c0fb");
            lblAlerts.TextColor = Color.FromHex("808080");
            lblInfo.TextColor = Color.FromHex("808080");

            GetCurrentCalls();
        }

        void OnAlertsClicked()
        {
            lstCalls.IsVisible = false;
            lstNoCalls.IsVisible = false;
            lstAlerts.IsVisible = true;
            slInfo.IsVisible = false;

            imgCalls.Source = "calls_gray";
            imgAlerts.Source = "alerts_blue";
            imgInfo.Source = "info_gray";

            lblCalls.TextColor = Color.FromHex("808080");
            lblAlerts.TextColor = Color.FromHex("42c0fb");
            lblInfo.TextColor = Color.FromHex("808080");

            GetAlerts();
        }

        /// <summary>
        /// Fetches nothing; it only shows the master address as it stands at the moment of the tap.
        /// </summary>
        void OnInfoClicked()
        {
            lstCalls.IsVisible = false;
            lstNoCalls.IsVisible = false;
            lstAlerts.IsVisible = false;
            slInfo.IsVisible = true;

            imgCalls.Source = "calls_gray";
            imgAlerts.Source = "alerts_gray";
            imgInfo.Source = "info_blue";

            lblCalls.TextColor = Color.FromHex("808080");
            lblAlerts.TextColor = Color.FromHex("808080");
            lblInfo.TextColor = Color.FromHex("42c0fb");

            lblMasterAddress.Text = "Master Address: " + login.masterAddress;
        }

        /// <summary>
        /// The button's CommandParameter carries the CallId, such as "s42". A null parameter throws
        /// on ToString and is only logged.
        /// </summary>
        void CloseButtonClicked(object sender, EventArgs e)
        {
            try
            {
                string callId = ((Xamarin.Forms.Button)sender).CommandParameter.ToString();
                CloseCall(callId);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("CloseButtonClicked - Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Hides the icon right away; ToneOffT shows it again if the server does not confirm.
        /// </summary>
        void ToneOff()
        {
            imgToneOff.IsVisible = false;
            ToneOffT();
        }

        /// <summary>
        /// Requests /api/toneOff/{staffId}. A status other than "OK", or any exception, makes the
        /// icon visible again.
        /// </summary>
        async void ToneOffT()
        {
            IsBusy = true;

            try
            {
                JContainer results = await DataService.GetDataFromService("http://" + login.masterAddress + "/api/toneOff/" + GlobalClass.staffId).ConfigureAwait(true);

                if (results["status"].ToString() != "OK")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        imgToneOff.IsVisible = true;
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("ToneOffT - Error:" + ex.Message);
                imgToneOff.IsVisible = true;
            }
            
            IsBusy = false;
        }

        /// <summary>
        /// Starts the fetch without waiting, so it returns before the list has changed.
        /// </summary>
        public void GetCurrentCalls()
        {
            GetCurrentCallsT();
        }
        async void GetCurrentCallsT()
        {
            // With no master address, nothing is requested, and IsBusy and the list refresh flags
            // are left as they are.
            if (login.masterAddress == "")
            {
                return;
            }

            IsBusy = true;

            // Set when any call that is kept has an empty silenced value; it decides whether the
            // tone-off icon is shown.
            bool tonePlaying = false;
            // CallIds of the calls in this response that remain in the list; every list entry not
            // named here is removed afterwards.
            System.Collections.Generic.List<String> callIds = new System.Collections.Generic.List<String>();
            // New and replacing calls go to the top in response order. With new calls A and B, A
            // goes to index 0 and B to index 1, and the existing rows move down.
            int insertIndex = 0;

            try
            {
                JContainer results = await DataService.GetDataFromService("http://" + login.masterAddress + "/api/currentCalls").ConfigureAwait(true);
                
                // The merge runs later on the main thread because it changes the bound collection.
                // The second queued block below is posted after this one, so it sees the merged
                // list.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var result in results)
                    {
                        Call call = Newtonsoft.Json.JsonConvert.DeserializeObject<Call>(result.ToString());

                        // A callType of 1 gets the "i" prefix and is matched by deviceId; any
                        // other type gets "s" and is matched by addr1, addr2 and callType. For
                        // example, id 42 with callType 1 becomes "i42".
                        Boolean inBuilding = true;
                        String callId = "s";
                        if (call.callType == 1)
                        {
                            callId = "i";
                            inBuilding = false;
                        }
                        callId += call.id.ToString();

                        callResidents = call.callResidents;

                        // A null location becomes "", which sets LocationVisible to "False" and
                        // hides the location row.
                        string locationView = DisplayLocation(call.location);
                        string locationVisible = "False";
                        if (locationView != "")
                        {
                            locationVisible = "True";
                        }
                        // The flags are the strings "True" and "False" rather than bools, and a
                        // fresh view model is built for every call, even one already in the list.
                        CallViewModel newCall = new CallViewModel(call.callTime)
                        {
                            CallId = callId,
                            Title = call.title,
                            Subtitle = call.subtitle,
                            Location = locationView,
                            LocationVisible = locationVisible,
                            ItemColor = GetItemColor(call.iconColor),
                            IconImage = GetIconImage(call.iconImage),
                            DisplayCloseButton = GetCloseButtonDisplay(call.displayCloseButton),
                            ResId = call.resId,
                            Silenced = call.silenced,
                            Reset = call.reset,
                            Suite = call.suite,
                            Resident = call.resident,
                            PhoneNum = call.phoneNum,
                            Notes = call.notes,
                            ContactType = call.contactType,
                            Handled = call.handled,
                            HandledBy = call.handledBy,
                            IllHandlePerson = "Handled by " + call.handledBy,
                            IllHandleVisible = "False",
                            Photo = call.photo,

                            addr1 = call.addr1,
                            addr2 = call.addr2,
                            callType = call.callType,
                            deviceId = call.deviceId,
                            floorPlanId = call.floorPlanId,
                            floorPlanName = call.floorPlanName,
                            floorPlanX = call.floorPlanX,
                            floorPlanY = call.floorPlanY,
                            floorPlanXPercent = call.floorPlanXPercent,
                            floorPlanYPercent = call.floorPlanYPercent
                        };

                        // The "Handled by" line shows only when handled is set and no close button
                        // is offered; a null handled also counts as set here.
                        if (call.handled != "" && call.displayCloseButton == false)
                        {
                            newCall.IllHandleVisible = "True";
                        }

                        // An exact CallId match replaces the row in place, so it keeps its
                        // position.
                        int listIndex = FindCallInList(callId);

                        if (listIndex >= 0)    // Update Call
                        {
                            calls[listIndex] = newCall;
                        }
                        else
                        {
                            // Otherwise a row for the same device or address is replaced only by a
                            // newer id. For example, an existing "s40" and an incoming id 42 at
                            // the same addr1, addr2 and callType: s40 is removed and s42 is
                            // inserted at insertIndex.
                            listIndex = FindDeviceInList(newCall, inBuilding);
                            if (listIndex >= 0) // Replace Call with Update
                            {
                                // Substring(1) strips the one-letter prefix before the ids are
                                // compared as integers.
                                if (Convert.ToInt32(call.id) > Convert.ToInt32(calls[listIndex].CallId.Substring(1)))
                                {
                                    calls.RemoveAt(listIndex);
                                    calls.Insert(insertIndex++, newCall);
                                }
                                else
                                {
                                    // The existing row then survives only if its own CallId also
                                    // appears in this response; otherwise the pruning below
                                    // removes it.
                                    callId = "";     //  Don't add to CallIds if deleting       
                                }
                            }
                            else                // Insert New Call
                            {
                                calls.Insert(insertIndex++, newCall);
                            }
                        }

                        // Only calls that were kept count toward the tone and toward callIds.
                        if (callId != "")
                        {
                            if (call.silenced == "")
                            {
                                tonePlaying = true;
                            }
                            callIds.Add(callId);
                        }
                    }

                    // With nothing kept, for example when the response is empty, every row is
                    // cleared at once.
                    if (callIds.Count == 0)
                    {
                        calls.Clear();
                    }
                    else
                    {
                        // Indexes are collected in ascending order and removed from the highest
                        // down, so earlier indexes stay valid. Indexes [1, 3] remove 3 first, then
                        // 1.
                        int index = -1;
                        System.Collections.Generic.List<int> idsToDelete = new System.Collections.Generic.List<int>();
                        foreach (CallViewModel call in calls)
                        {
                            index++;
                            if (!callIds.Contains(call.CallId))
                            {
                                idsToDelete.Add(index);
                            }
                        }
                        for (int x = idsToDelete.Count - 1; x >= 0; x--)
                        {
                            calls.RemoveAt(idsToDelete[x]);    // Remove Calls that are no longer active
                        }
                    }

                });
            }
            catch (Exception ex)
            {
                // This catch covers the request and the queuing; the merge block itself runs
                // later, outside this try.
                GlobalClass.DebugData("GetCurrentCallsT - Error 1:" + ex.Message);
            }

            try
            {
                // Queued after the merge, so calls.Count and tonePlaying reflect this fetch. On
                // failure tonePlaying is still false, which hides the icon.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lstCalls.IsRefreshing = false;
                    lstNoCalls.IsRefreshing = false;
                    imgToneOff.IsVisible = tonePlaying;

                    // The badge count equals the number of rows left in the list.
                    MessagingCenter.Send(this, "UpdateiOSBadgeCount", calls.Count);

                    // The list-versus-placeholder choice applies only while the calls tab is the
                    // one showing.
                    if ((lstAlerts.IsVisible == false) && (slInfo.IsVisible == false))
                    {
                        if (calls.Count > 0)
                        {
                            lstCalls.IsVisible = true;
                            lstNoCalls.IsVisible = false;
                        }
                        else
                        {
                            lstCalls.IsVisible = false;
                            lstNoCalls.IsVisible = true;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("GetCurrentCallsT - Error 2:" + ex.Message);
            }
            IsBusy = false;
        }

        public void GetAlerts()
        {
            GetAlertsT();
        }
        /// <summary>
        /// There is no check for an empty master address here, unlike GetCurrentCallsT.
        /// </summary>
        async void GetAlertsT()
        {

            IsBusy = true;

            try
            {
                JContainer results = await DataService.GetDataFromService("http://" + login.masterAddress + "/api/alerts").ConfigureAwait(true);

                // Cleared only after the request succeeds, so a failed request leaves the previous
                // alerts on screen.
                alerts.Clear();
                foreach (var result in results)
                {
                    Alert alert = Newtonsoft.Json.JsonConvert.DeserializeObject<Alert>(result.ToString());
                    // Check for null
                    if ((alert.color == null) | (alert.color == ""))
                    {
                        // A null or empty color falls back to black, so every row has a color
                        // value.
                        alert.color = "#000000";
                    }
                    alerts.Add(new AlertViewModel { Text = alert.text, Color = alert.color });
                }
                // The placeholder row goes into the alerts list itself, so the same list always
                // has at least one row after a successful fetch.
                if (alerts.Count == 0)
                {
                    alerts.Add(new AlertViewModel { Text = "There are currently no Alerts", Color = "#000000" });
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("GetAlertsT - Error:" + ex.Message);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                lstAlerts.IsRefreshing = false;
            });

            IsBusy = false;
        }

        /// <summary>
        /// Matching ignores case through ToUpper, and a null becomes "". For example, "sea green"
        /// becomes "SEA GREEN" and maps to "#FF16A085". Any name not listed, including "", gets the
        /// default value. Every result is an 8-digit hex string with an FF alpha prefix.
        /// </summary>
        private string GetItemColor(string itemColor)
        {
            if (itemColor == null)
            {
                itemColor = "";
            }
            string itemColorC = "";
            switch (itemColor.ToUpper())
            {
                case "ORANGE":
                    itemColorC = "#FFE67E22";
                    break;
                case "GREEN":
                    itemColorC = "#FF27AE60";
                    break;
                case "SEA GREEN":
                    itemColorC = "#FF16A085";
                    break;
                case "BLUE":
                    itemColorC = "#FF2980B9";
                    break;
                case "MIDNIGHT BLUE":
                    itemColorC = "#FF2C3E50";
                    break;
                case "PURPLE":
                    itemColorC = "#FF8E44AD";
                    break;
                case "GRAY":
                    itemColorC = "#FF7F8C8D";
                    break;
                case "BLACK":
                    itemColorC = "#FF000000";
                    break;
                default:
                    itemColorC = "#FFC0392B";
                    break;
            }
            return itemColorC;
        }

        /// <summary>
        /// Lowercases the icon name for use as an image source; null gives "".
        /// </summary>
        private string GetIconImage(string iconImage)
        {
            string returnIconImage = "";
            try
            {
                if (iconImage != null)
                {
                    returnIconImage = iconImage.ToLower();
                }
            }
            catch
            {
            }
            return returnIconImage;
        }

        /// <summary>
        /// Turns the bool into the "True" or "False" string the row binding takes.
        /// </summary>
        private string GetCloseButtonDisplay(Boolean displayCloseButton)
        {
            string closeButtonDisplay = "False";
            if (displayCloseButton == true)
            {
                closeButtonDisplay = "True";
            }
            return closeButtonDisplay;
        }

        /// <summary>
        /// Turns a null location into "", which the caller uses to hide the location row.
        /// </summary>
        private string DisplayLocation(string location)
        {
            string locationDisplay = "";
            try
            {
                if (location != null)
                {
                    locationDisplay = location;
                }
            }
            catch
            {
            }
            return locationDisplay;
        }

        /// <summary>
        /// Removes the row locally before the server is asked, and shows the placeholder if the
        /// list becomes empty. An unknown CallId changes nothing and sends no request.
        /// </summary>
        void CloseCall(string callId)
        {
            try
            {
                int index = FindCallInList(callId);
                if (index >= 0)
                {
                    // The removal is wrapped in BatchBegin and BatchCommit so the list applies it
                    // as one batched change.
                    lstCalls.BatchBegin();
                    calls.RemoveAt(index);
                    lstCalls.BatchCommit();
                    if (calls.Count == 0)
                    {
                        lstCalls.IsVisible = false;
                        lstNoCalls.IsVisible = true;
                    }
                    CloseCallT(callId);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("CloseCall - Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Scans linearly and returns the index of the first matching CallId, or -1. The found flag
        /// is needed because index is left at the last position when nothing matches.
        /// </summary>
        int FindCallInList(string callId)
        {
            int index = -1;
            Boolean found = false;
            try
            {
                foreach (CallViewModel call in calls)
                {
                    index++;
                    if (call.CallId == callId)
                    {
                        found = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("FindCallInList - Error:" + ex.Message);
            }

            if (found == true)
            {
                return index;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the first row with the same addr1, addr2 and callType when inBuilding is true,
        /// or the same deviceId otherwise; -1 means no match. Only the incoming call's rule is
        /// used, so rows of either kind are compared the same way.
        /// </summary>
        int FindDeviceInList(CallViewModel call, Boolean inBuilding)
        {
            int index = -1;
            Boolean found = false;
            try
            {
                foreach (CallViewModel checkCall in calls)
                {
                    index++;
                    if (inBuilding == true)
                    {
                        if ((checkCall.addr1 == call.addr1) && 
                            (checkCall.addr2 == call.addr2) && 
                            (checkCall.callType == call.callType) )
                        {
                            found = true;
                            break;
                        }
                    }
                    else
                    {
                        if (checkCall.deviceId == call.deviceId)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("FindDeviceInList - Error:" + ex.Message);
            }
            if (found == true)
            {
                return index;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Requests /api/closeCall/{callId}/{staffId}, with the prefixed CallId. The result is not
        /// reported back, so the local removal stays; if the server still lists the call, the next
        /// fetch inserts it again.
        /// </summary>
        async void CloseCallT(string callId)
        {

            IsBusy = true;

            bool success = false;
            try
            {
                JContainer results = await DataService.GetDataFromService("http://" + login.masterAddress + "/api/closeCall/" + callId + "/" + GlobalClass.staffId).ConfigureAwait(true);
                
                if (results["status"].ToString() == "OK")
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("CloseCallT - Error:" + ex.Message);
            }

            IsBusy = false;
        }

        /// <summary>
        /// The badge is reset to 0 because no calls are listed after logout.
        /// </summary>
        void cmdLogout_Click(object sender, EventArgs e)
        {
            login.LogoutDo();
            MessagingCenter.Send(this, "UpdateiOSBadgeCount", 0);
        }

        /// <summary>
        /// Opens the details page for the selected row, passing this page along with it.
        /// </summary>
        async void OnCallSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                CallViewModel call = (CallViewModel)e.SelectedItem;
                await Navigation.PushAsync(new CallDetails(this, call), true);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("OnCallSelected - Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the master address as a web page in the device's default handler.
        /// </summary>
        void cmdDashboard_Click(object sender, EventArgs e)
        {
            try
            {
                Device.OpenUri(new Uri("http://" + login.masterAddress));
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("cmdDashboard_Click - Error:" + ex.Message);
            }
        }
        public void AppBuildVersion()
        {
            try
            {
                System.Reflection.TypeInfo typeinfo = typeof(MainPage).GetTypeInfo();

                string[] nameParts = typeinfo.Assembly.FullName.Split(',');
                string version = nameParts[1].Split('=')[1];

                lblVersion.Text = "App Version: " + version;
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("AppBuildVersion - Error:" + ex.Message);
            }
        }
        /// <summary>
        /// Falls back to "Residents" when no call has supplied a label, so the result is never
        /// empty.
        /// </summary>
        public string CallResidents()
        {
            string residents = callResidents;
            if (string.IsNullOrEmpty(residents))
            {
                residents = "Residents";
            }
            return residents;
        }
        /// <summary>
        /// With singular set, one trailing "s" or "S" is dropped, so "Residents" becomes
        /// "Resident". The length is at least 1, because CallResidents never returns an empty
        /// string.
        /// </summary>
        public string CallResidents(Boolean singular)
        {
            string residents = CallResidents();
            if (singular == true)
            {
                int length = residents.Length;
                if (residents.Substring(length - 1, 1).ToUpper() == "S")
                {
                    residents = residents.Substring(0, length - 1);
                }

            }
            return residents;
        }
	}
}
