using AndroidDevice;
using Xamarin.Forms;
using Xunit;

namespace BrareVia.Tests;

// The app's features, through MainActivity on the device stand-in and the Master stand-in.
public class DeviceTests : IClassFixture<Master>
{
    readonly Master master;

    public DeviceTests(Master master)
    {
        this.master = master;
        // xUnit builds a new instance of this class for every test, so resetting here starts each
        // test from data.json even after an earlier test edited or closed calls.
        master.Reset();
    }

    static string Ago(TimeSpan span) => (DateTime.Now - span).ToString("yyyy-MM-dd HH:mm:ss");

    [Fact]
    public void FindsTheMaster()
    {
        using var device = new Device();
        Assert.Contains("label lblMaster: BrareVia Master found on local network", device.Screen);
    }

    [Fact]
    public void LogsInWithAStaffCode()
    {
        using var device = new Device();
        device.Do("type txtLoginCode 9999");
        Assert.Contains("alert: BrareVia: Invalid Staff Security Code [OK]", device.Do("tap cmdLogin"));
        device.Do("type txtLoginCode");
        Assert.Contains("alert: BrareVia: Invalid Staff Security Code [OK]", device.Do("tap cmdLogin"));
        Assert.StartsWith("== Login ==", device.Screen);
        device.Do("type txtLoginCode 12 34");
        Assert.StartsWith("== MainPage ==", device.Do("tap cmdLogin"));
    }

    [Fact]
    public void StaysLoggedInAfterARestart()
    {
        string folder;
        using (var device = Device.LoggedIn())
            folder = device.Folder;
        // The first device has quit before this one starts on the same folder, so the relaunch can
        // only rely on the login state the first one left on disk.
        using var restarted = new Device(folder);
        Assert.StartsWith("== MainPage ==", restarted.Screen);
        // A call title on the main page shows that the relaunch also loaded the calls, not only
        // the page.
        Assert.Contains("label: EMERGENCY PULL CORD", restarted.Screen);
    }

    [Fact]
    public void ShowsTheCalls()
    {
        // Pins call 101's time so its elapsed label is predictable: five minutes back reads "5
        // minutes ago".
        master.EditCall("101", call => call["callTime"] = Ago(TimeSpan.FromMinutes(5)));
        using var device = Device.LoggedIn();
        Assert.Contains("image imgToneOff: toneOff", device.Screen);
        // Row 101 is unhandled and ends in a button with empty text, while the handled 102 row
        // ends in a handled-by label and a person image.
        Assert.Contains("  1: box #FFC0392B | image: pullcord | label: 101 | label: Doe, Jane | label: EMERGENCY PULL CORD | label: 5 minutes ago | button: \n", device.Screen);
        // Stops before the time label, whose value comes from data.json and not from the test.
        Assert.Contains("  2: box #FFE67E22 | image: bathroom | label: 102 | label: Roe, John | label: BATHROOM CALL | label: ", device.Screen);
        Assert.Contains(" | label: Handled by Sam Carter | box #FF7F8C8D | image: person\n", device.Screen);
        Assert.Contains("  3: box #FF8E44AD | image: pendant | label: 210", device.Screen);
    }

    [Fact]
    public void RefreshesTheTimeSinceACall()
    {
        master.EditCall("101", call => call["callTime"] = Ago(TimeSpan.FromSeconds(45)));
        using var device = Device.LoggedIn();
        // Login can take a few seconds after the 45 s was set, so 45 to 49 is accepted.
        Assert.Matches("label: 4[5-9] seconds ago", device.Screen);
        // After the wait more than 60 s have passed, e.g. 66 s: seconds is 66, not below 60, and
        // minutes is round(1.1) = 1, so the text reads "1 minute ago". The show event only asks
        // for the screen and does not pull, so the label must have been refreshed by the app.
        Thread.Sleep(21000);
        Assert.Contains("label: 1 minute ago", device.Do("show"));
    }

    [Fact]
    public void MergesTheCallsWithTheMastersList()
    {
        using var device = Device.LoggedIn();
        // One edit changes, closes and adds calls at once, so a single pull shows how the list is
        // merged.
        master.Edit(data =>
        {
            var calls = data["calls"]!.AsArray();
            calls[1]!["title"] = "BATHROOM CALL AGAIN";
            // Closing the third call removes it from currentCalls, which lists only calls with no
            // closed value.
            calls[2]!["closed"] = Ago(TimeSpan.Zero);
            var newer = calls[0]!.DeepClone();
            newer["id"] = "105";
            newer["title"] = "NEWER PULL CORD";
            calls.Add(newer);
            var older = calls[1]!.DeepClone();
            older["id"] = "99";
            older["title"] = "OLDER BATHROOM CALL";
            calls.Add(older);
        });
        // Four open calls remain but only two rows are expected: each copy keeps its source's
        // fields except id and title, and the higher id wins its row, 105 over 101 and 102 over
        // 99.
        var screen = device.Do("pull lstCalls");
        Assert.Contains("  1: box #FFC0392B | image: pullcord | label: 101 | label: Doe, Jane | label: NEWER PULL CORD", screen);
        Assert.Contains("  2: box #FFE67E22 | image: bathroom | label: 102 | label: Roe, John | label: BATHROOM CALL AGAIN", screen);
        Assert.DoesNotContain("  3:", screen);

        // With every call closed currentCalls is empty, so the page must replace the call list
        // with lstNoCalls and drop the tone-off image.
        master.Edit(data => { foreach (var call in data["calls"]!.AsArray()) call!["closed"] = Ago(TimeSpan.Zero); });
        screen = device.Do("pull lstCalls");
        Assert.Contains("list lstNoCalls:\n  1: label: There are currently no Calls\n", screen);
        Assert.DoesNotContain("lstCalls", screen);
        Assert.DoesNotContain("imgToneOff", screen);
    }

    [Fact]
    public void ClosesACall()
    {
        using var device = Device.LoggedIn();
        // Tapping row 1 closes call 101, and closedBy records 1, the staff id that code 1234 from
        // LoggedIn maps to.
        Assert.DoesNotContain("EMERGENCY PULL CORD", device.Do("tap lstCalls 1"));
        Assert.Equal("1", master.Call("101")["closedBy"]!.ToString());
    }

    [Fact]
    public void TurnsTheToneOff()
    {
        using var device = Device.LoggedIn();
        // The Master's toneOff stamps silenced on every open call that has none, so the image must
        // stay hidden after a pull too.
        Assert.DoesNotContain("imgToneOff", device.Do("tap imgToneOff"));
        Assert.NotEqual("", master.Call("101")["silenced"]!.ToString());
        Assert.DoesNotContain("imgToneOff", device.Do("pull lstCalls"));

        master.Reset();
        device.Do("pull lstCalls");
        // After Reset the calls are unsilenced and the pull brings the image back. With the Master
        // down the tap must fail and leave the image showing.
        Assert.Contains("image imgToneOff: toneOff", master.WhileDown(() => device.Do("tap imgToneOff")));
    }

    [Fact]
    public void ShowsTheMastersRefusals()
    {
        using var device = Device.LoggedIn();
        // The test expects the first staff record to be the logged-in one; without it the Master
        // answers toneOff with "Unknown staff member" and the image stays.
        master.Edit(data => data["staff"]!.AsArray().RemoveAt(0));
        Assert.Contains("image imgToneOff: toneOff", device.Do("tap imgToneOff"));

        master.Reset();
        device.Do("select lstCalls 1");
        // The call is marked handled after its details are already open, so the button is still
        // offered and the alert text comes from the Master's already-handled reply, which names
        // handledBy.
        master.EditCall("101", call => { call["handled"] = Ago(TimeSpan.Zero); call["handledBy"] = "Sam Carter"; });
        Assert.Contains("alert: BrareVia: This call is already being handled by Sam Carter [OK]", device.Do("tap cmdIllHandleThis"));
    }

    [Fact]
    public void ShowsTheAlerts()
    {
        using var device = Device.LoggedIn();
        var screen = device.Do("tap lblAlerts");
        Assert.Contains("list lstAlerts:\n  1: label: Fire drill at 2 pm today\n  2: label: Wing B elevator out of service\n", screen);
        // An empty alerts array must show the placeholder row after a pull.
        master.Edit(data => data["alerts"] = new System.Text.Json.Nodes.JsonArray());
        Assert.Contains("list lstAlerts:\n  1: label: There are currently no Alerts\n", device.Do("pull lstAlerts"));
    }

    [Fact]
    public void ShowsTheInfoAndOpensTheDashboard()
    {
        using var device = Device.LoggedIn();
        var screen = device.Do("tap imgInfo");
        Assert.Contains("label lblVersion: App Version: 1.0.0.0", screen);
        Assert.Contains("label lblMasterAddress: Master Address: 127.0.0.1", screen);
        Assert.Contains("opened: http://127.0.0.1/", device.Do("tap cmdDashboard"));
    }

    [Fact]
    public void LogsOut()
    {
        using var device = Device.LoggedIn();
        // Waits for the token registration that login starts, so the logout below has a token to
        // remove.
        Device.WaitFor(() => master.Data["tokens"]!.AsArray().Count == 1);
        device.Do("tap imgInfo");
        var screen = device.Do("tap cmdLogout");
        Assert.StartsWith("== Login ==", screen);
        Assert.Contains("label lblMaster: BrareVia Master found on local network", screen);
        Assert.Contains("button cmdLogin: Login", screen);
        // Logout must log a LOGO event whose data is the staff id, 1.
        Assert.Contains(master.Data["events"]!.AsArray(), e => e!["type"]!.ToString() == "LOGO" && e["data"]!.ToString() == "1");
        // logoutDo.php keeps only the tokens other than the one named, so the count falls back to
        // 0.
        Device.WaitFor(() => master.Data["tokens"]!.AsArray().Count == 0);
    }

    [Fact]
    public void ShowsACallsDetails()
    {
        using var device = Device.LoggedIn();
        var screen = device.Do("select lstCalls 1");
        Assert.StartsWith("== CallDetails ==", screen);
        foreach (var line in new[]
        {
            "label lblCallDetails_Type: EMERGENCY PULL CORD", "label lblCallDetails_Resident_Label: Resident:",
            "label lblCallDetails_Resident: Doe, Jane", "image imgCallDetails_Resident: http://127.0.0.1/photos/7 200x240",
            "label lblCallDetails_Suite: 101", "label lblCallDetails_PhoneNum: (555) 123-4567",
            "label lblCallDetails_CallTime: 12/10/2026 8:15 AM", "button cmdIllHandleThis: I'll Handle This",
            "label lblCallDetails_ResetTime_Label: Reset Time:", "label lblCallDetails_Notes_Label: Resident Notes:",
            "label lblCallDetails_Notes: Uses a walker.", "label lblCallDetails_FloorPlan_Label: Main Floor",
            "image imgCallDetails_FloorPlan: http://127.0.0.1/floorPlan/1 800x600", "image imgMarker: mapMarker at 400,150",
        })
            Assert.Contains(line + "\n", screen);
        // Rows for values this call does not have are left out, not shown empty.
        Assert.DoesNotContain("lblCallDetails_Handled", screen);
        Assert.DoesNotContain("lblCallDetails_Location", screen);
    }

    [Fact]
    public void ShowsHandledResetAndLocationDetails()
    {
        // callResidents is copied into every call in currentCalls; setting it to Patients turns
        // the Resident labels into Patient ones.
        master.Edit(data => data["callResidents"] = "Patients");
        // Gives call 7 a silence time, so its details show a tone-silenced duration computed from
        // it.
        master.EditCall("7", call => call["silenced"] = "2026-12-10 11:05:00");
        using var device = Device.LoggedIn();
        var screen = device.Do("select lstCalls 2");
        foreach (var line in new[]
        {
            "label lblCallDetails_Resident_Label: Patient:", "label lblCallDetails_Handled_Label: Handled:",
            "label lblCallDetails_Handled: 12/10/2026 8:21 AM", "label lblCallDetails_HandledBy: Sam Carter",
            "label lblCallDetails_ToneSilenced_Duration: Duraction 30 seconds", "label lblCallDetails_ResetTime: 12/10/2026 8:32 AM",
            "label lblCallDetails_ResetTime_Duration: Duraction 12 minutes", "label lblCallDetails_Notes_Label: Patient Notes:",
        })
            Assert.Contains(line + "\n", screen);
        // Once a call is handled the button is gone, and with no photo or floor plan those images
        // and labels are left out.
        Assert.DoesNotContain("cmdIllHandleThis", screen);
        Assert.DoesNotContain("imgCallDetails", screen);
        Assert.DoesNotContain("FloorPlan", screen);

        // back returns to the call list so that the third row can be opened.
        device.Do("back");
        screen = device.Do("select lstCalls 3");
        Assert.Contains("label lblCallDetails_Location_Label: Wireless Location:\nlabel lblCallDetails_Location: Main Office, Bathroom\n", screen);
        Assert.Contains("label lblCallDetails_ToneSilenced_Duration: Duraction 2 hours\n", screen);
        Assert.DoesNotContain("ResetTime", screen);
        Assert.DoesNotContain("Handled", screen);
    }

    [Fact]
    public void PlacesAPhoneCall()
    {
        using var device = Device.LoggedIn();
        device.Do("select lstCalls 1");
        // The number is dialed without its punctuation: (555) 123-4567 opens tel:5551234567. The
        // PHON event carries the call id with the prefix s, the letter the Master uses for any
        // callType other than 1.
        Assert.Contains("opened: tel:5551234567", device.Do("tap lblCallDetails_PhoneNum"));
        Assert.Contains(master.Data["events"]!.AsArray(), e => e!["type"]!.ToString() == "PHON" && e["callId"]!.ToString() == "s101");
    }

    [Fact]
    public void HandlesACall()
    {
        using var device = Device.LoggedIn();
        device.Do("select lstCalls 1");
        // With the Master down the claim must fail, showing an alert and keeping the button and
        // the unhandled state. The retry after the restart must succeed and store the staff name,
        // Pat Sample, as handledBy.
        var failed = master.WhileDown(() => device.Do("tap cmdIllHandleThis"));
        Assert.Contains("alert: BrareVia: ", failed);
        Assert.Contains("button cmdIllHandleThis: I'll Handle This", failed);
        Assert.DoesNotContain("lblCallDetails_HandledBy", failed);
        var screen = device.Do("tap cmdIllHandleThis");
        Assert.DoesNotContain("cmdIllHandleThis", screen);
        Assert.Contains("label lblCallDetails_HandledBy: Pat Sample", screen);
        Assert.Equal("Pat Sample", master.Call("101")["handledBy"]!.ToString());
    }

    [Fact]
    public void ShowsAPushMessageAndRefreshesTheCalls()
    {
        using var device = Device.LoggedIn();
        master.EditCall("7", call => call["title"] = "PENDANT CALL AGAIN");
        // sound=medium must post to the BrareVia_MEDIUM channel, whose sound is the raw resource
        // brarevia_med_notify, 2130968578 in Resource.Raw. The push must also refetch the calls,
        // so the edited title shows.
        var screen = device.Do("push message=Pull cord in 101 sound=medium");
        Assert.Contains("shade: BrareVia_MEDIUM (android.resource://com.brarevia.staff/2130968578) BrareVia: Pull cord in 101\n", screen);
        Assert.Contains("label: PENDANT CALL AGAIN", screen);
    }

    [Fact]
    public void ChoosesTheChannelBySound()
    {
        using var device = Device.LoggedIn();
        Assert.Contains("shade: BrareVia_LOW (android.resource://com.brarevia.staff/2130968577) BrareVia: Low\n", device.Do("push message=Low sound=low"));
        // A push with no sound value falls back to the HIGH channel.
        Assert.Contains("shade: BrareVia_HIGH (android.resource://com.brarevia.staff/2130968576) BrareVia: High\n", device.Do("push message=High"));
        master.EditCall("7", call => call["title"] = "PENDANT CALL AGAIN");
        // The two earlier notifications are still in the shade; a push without a message adds none
        // of its own but still refreshes the calls.
        var screen = device.Do("push sound=low");
        Assert.Equal(2, screen.Split("shade:").Length - 1);
        Assert.Contains("label: PENDANT CALL AGAIN", screen);
    }

    [Fact]
    public void RegistersTheFirebaseToken()
    {
        using var device = Device.LoggedIn();
        var token = File.ReadAllText(Path.Combine(device.Folder, "firebase-token"));
        // The first registration must carry the device's stored token with installation 1001 and
        // staff 1, and nothing else.
        Device.WaitFor(() => master.Data["tokens"]!.ToJsonString() == "[{\"type\":\"Android\",\"token\":\"" + token + "\",\"instId\":\"1001\",\"staffId\":\"1\"}]");
        device.Do("token");
        // The token event gives the device a new token. setAndroidRegId.php replaces only a record
        // with the same token, so the old one stays and the count reaches 2.
        Device.WaitFor(() => master.Data["tokens"]!.AsArray().Count == 2);
        Assert.NotEqual(token, File.ReadAllText(Path.Combine(device.Folder, "firebase-token")));
    }

    [Fact]
    public void ClearsTheNotificationsWhenTheCallsShow()
    {
        using var device = Device.LoggedIn();
        device.Do("select lstCalls 1");
        Assert.Contains("shade:", device.Do("push message=Pull cord in 101"));
        // Going back to the call list must clear the shade.
        Assert.DoesNotContain("shade:", device.Do("back"));
    }

    [Fact]
    public void RegistersTheIOSToken()
    {
        // Runs the Phone in this process instead of a Device process, so the test can reach
        // Application.Current and call SendiOSDeviceToken directly.
        var phone = new Phone(Directory.CreateTempSubdirectory().FullName);
        phone.Launch();
        phone.Do("type txtLoginCode 1234");
        phone.Do("tap cmdLogin");
        // Waits until the Android registration has recorded tokenType, so the check below shows
        // the iOS token replacing it.
        Device.WaitFor(() => Application.Current.Properties["tokenType"] as string == "Android");
        ((App)Application.Current).login.SendiOSDeviceToken("ios token");
        phone.Do("show");
        Assert.Contains(master.Data["tokens"]!.AsArray(), t => t!["type"]!.ToString() == "iOS" && t["token"]!.ToString() == "ios token");
        Assert.Equal("iOS", Application.Current.Properties["tokenType"]);
    }
}
