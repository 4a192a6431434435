/*
 * Shows one call's details on a page and lets the logged-in staff member claim the call. The
 * constructor stores the owning MainPage and the call's view model, then DisplayCallDetails fills
 * the labels, shows or hides rows depending on which timestamps are non-empty, and loads the
 * resident photo and floor plan from the server at parent.login.masterAddress. MoveMarker places a
 * marker on the floor plan, and the two SizeChanged handlers run it again because image bounds are
 * only known after layout. Tapping the phone number logs an event and opens the dialer. The claim
 * button updates the page at once, then calls the server, and restores the button if that request
 * throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrareVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallDetails : ContentPage
    {
        /// <summary>
        /// Owning page; it supplies the server address through login, the event logger and the
        /// CallResidents wording.
        /// </summary>
        MainPage parent;
        /// <summary>
        /// The call being shown; its empty strings mean "not happened yet" throughout this page.
        /// </summary>
        CallViewModel call;
        
        public CallDetails (MainPage parent, CallViewModel call)
        {
            // Must run before DisplayCallDetails, because it creates the named controls that
            // method sets.
            InitializeComponent ();

            this.parent = parent;
            this.call = call;
            DisplayCallDetails();
        }

        private void DisplayCallDetails()
        {
            var timeCalledF = "";
            var silencedF = "";
            var resetF = "";
            var handleByF = "";
            var handledF = "";
            var silencedDuration = "";
            var resetDuration = "";

            // Default state: the reset row is shown and every optional row is hidden; the code
            // below turns rows back on only when the call's data calls for them.
            lblCallDetails_ResetTime_Label.IsVisible = true;
            lblCallDetails_ResetTime.IsVisible = true;
            lblCallDetails_ResetTime_Duration.IsVisible = true;

            lblCallDetails_Location_Label.IsVisible = false;
            lblCallDetails_Location.IsVisible = false;
            imgCallDetails_Resident.IsVisible = false;
            lblCallDetails_Handled_Label.IsVisible = false;
            lblCallDetails_Handled.IsVisible = false;
            lblCallDetails_HandledBy.IsVisible = false;
            cmdIllHandleThis.IsVisible = false;
            lblCallDetails_FloorPlan_Label.IsVisible = false;
            imgCallDetails_FloorPlan.IsVisible = false;
            imgMarker.IsVisible = false;

            try
            {
                // The photo URL is built from ResId, so the Photo value only acts as an "a photo
                // exists" flag; the image is cached for one hour.
                if (call.Photo != "")
                {
                    imgCallDetails_Resident.Source = new UriImageSource() { Uri = new Uri("http://" + parent.login.masterAddress + "/photos/" + call.ResId), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0) };
                    imgCallDetails_Resident.IsVisible = true;
                }
                
                // The claim button appears only for an "L" call that is neither handled nor reset;
                // otherwise the handled rows show if a handled time exists.
                if (call.Handled == "" && call.Reset == "" && call.ContactType == "L")
                {
                    cmdIllHandleThis.IsVisible = true;
                }
                else
                {
                    if (call.Handled != "")
                    {
                        lblCallDetails_Handled_Label.IsVisible = true;
                        lblCallDetails_Handled.IsVisible = true;
                        lblCallDetails_HandledBy.IsVisible = true;
                    }
                }

                // Each timestamp is tested for "" before Convert.ToDateTime, which would throw on
                // an empty string. Durations are measured from OrigCallTime.
                if (call.Silenced != "")
                {
                    var span = Convert.ToDateTime(call.Silenced) - Convert.ToDateTime(call.OrigCallTime);
                    // The duration uses the largest unit still below 60, each rounded by
                    // Convert.ToInt32. For example, 45 s gives "45 seconds", 90 s gives minutes =
                    // 2 (1.5 rounded) and so "2 minutes", and 7200 s gives "2 hours".
                    var seconds = Convert.ToInt32(span.TotalSeconds);
                    var minutes = Convert.ToInt32(span.TotalMinutes);
                    var hours = Convert.ToInt32(span.TotalHours);

                    if (seconds < 60)
                    {
                        silencedDuration = "Duraction " + seconds.ToString() + " second" + ((seconds > 1) ? "s" : "");
                    }
                    else if (minutes < 60)
                    {
                        silencedDuration = "Duraction " + minutes.ToString() + " minute" + ((minutes > 1) ? "s" : "");
                    }
                    else
                    {
                        silencedDuration = "Duraction " + hours.ToString() + " hour" + ((hours > 1) ? "s" : "");
                    }
                }

                if (call.Reset != "")
                {
                    var span = Convert.ToDateTime(call.Reset) - Convert.ToDateTime(call.OrigCallTime);
                    var seconds = Convert.ToInt32(span.TotalSeconds);
                    var minutes = Convert.ToInt32(span.TotalMinutes);
                    var hours = Convert.ToInt32(span.TotalHours);

                    if (seconds < 60)
                    {
                        resetDuration = "Duraction " + seconds.ToString() + " second" + ((seconds > 1) ? "s" : "");
                    }
                    else if (minutes < 60)
                    {
                        resetDuration = "Duraction " + minutes.ToString() + " minute" + ((minutes > 1) ? "s" : "");
                    }
                    else
                    {
                        resetDuration = "Duraction " + hours.ToString() + " hour" + ((hours > 1) ? "s" : "");
                    }
                }
                else if (call.ContactType != "L") {
                    lblCallDetails_ResetTime_Label.IsVisible = false;
                    lblCallDetails_ResetTime.IsVisible = false;
                    lblCallDetails_ResetTime_Duration.IsVisible = false;
                }
                
                // If any parse in this block throws, the later formatted values stay empty, but
                // the text assignments after the catch still run.
                timeCalledF = Convert.ToDateTime(call.OrigCallTime).ToString("M/d/yyyy h:mm tt");
                
                if (call.Handled != "")
                {
                    handledF = Convert.ToDateTime(call.Handled).ToString("M/d/yyyy h:mm tt");
                }

                if (call.HandledBy != "")
                {
                    handleByF = call.HandledBy;
                }
                
                if (call.Silenced != "")
                {
                    silencedF = Convert.ToDateTime(call.Silenced).ToString("M/d/yyyy h:mm tt");
                }

                if (call.Reset != "")
                {
                    resetF = Convert.ToDateTime(call.Reset).ToString("M/d/yyyy h:mm tt");
                }

                // A floor plan is shown only for a positive id. The marker is shown only when a
                // raw X or Y is positive, and it is positioned from the percent fields.
                if (call.floorPlanId > 0)
                {
                    lblCallDetails_FloorPlan_Label.Text = call.floorPlanName;
                    lblCallDetails_FloorPlan_Label.IsVisible = true;
                    
                    imgCallDetails_FloorPlan.Source = new UriImageSource() { Uri = new Uri("http://" + parent.login.masterAddress + "/floorPlan/" + call.floorPlanId), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0) };
                    imgCallDetails_FloorPlan.IsVisible = true;

                    if (call.floorPlanX > 0 || call.floorPlanY > 0)
                    {
                        imgMarker.IsVisible = true;

                        MoveMarker(Convert.ToDouble(call.floorPlanXPercent), Convert.ToDouble(call.floorPlanYPercent));
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("DisplayCallDetails - Error:" + e.Message);
            }

            // These assignments sit outside the try block, so they run even if a date or image
            // step above failed.
            lblCallDetails_Type.Text = call.Title;
            lblCallDetails_Resident_Label.Text = parent.CallResidents(true) + ":";
            lblCallDetails_Resident.Text = call.Resident;

            lblCallDetails_PhoneNum.Text = GlobalClass.FormatPhoneNumber(call.PhoneNum);
            // A tap on the phone label dials the unformatted number, not the displayed one.
            var gesture = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    PlacePhoneCall(call.PhoneNum);
                })
            };
            lblCallDetails_PhoneNum.GestureRecognizers.Add(gesture);
            
            lblCallDetails_Suite.Text = call.Suite;

            lblCallDetails_CallTime.Text = timeCalledF;
            lblCallDetails_Handled.Text = handledF;
            lblCallDetails_HandledBy.Text = handleByF;
            lblCallDetails_ToneSilenced.Text = silencedF;
            lblCallDetails_ToneSilenced_Duration.Text = silencedDuration;
            lblCallDetails_ResetTime.Text = resetF;
            lblCallDetails_ResetTime_Duration.Text = resetDuration;
            
            lblCallDetails_Location.Text = call.Location;

            lblCallDetails_Notes_Label.Text = parent.CallResidents(true) + " Notes:";
            lblCallDetails_Notes.Text = call.Notes;

            // The location row is hidden by default and shown only when text exists.
            if (call.Location != "")
            {
                lblCallDetails_Location_Label.IsVisible = true;
                lblCallDetails_Location.IsVisible = true;
            }
        }

        /// <summary>
        /// Turns fractional coordinates into a translation of the marker. It multiplies each
        /// fraction by the floor plan's current size, then shifts left by half the marker's width
        /// and up by its full height, so the marker's bottom-centre lands on the point. For
        /// example, xPercent 0.5 on a 400-wide image with a 20-wide marker gives 190, and yPercent
        /// 0.25 on a 300-high image with a 30-high marker gives 45.
        /// </summary>
        private void MoveMarker(double xPercent, double yPercent)
        {
            try
            {
                // Before layout these bounds can be zero, which is why the SizeChanged handlers
                // call this method again.
                double imgWidth = imgCallDetails_FloorPlan.Bounds.Size.Width;
                double imgHeight = imgCallDetails_FloorPlan.Bounds.Size.Height;

                double imgMarkerWidth = imgMarker.Bounds.Size.Width;
                double imgMarkerHeight = imgMarker.Bounds.Size.Height;

                double moveX = xPercent * imgWidth;
                double moveY = yPercent * imgHeight;

                moveX = moveX - (imgMarkerWidth / 2);
                moveY = moveY - imgMarkerHeight;

                imgMarker.TranslationX = moveX;
                imgMarker.TranslationY = moveY;
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("MoveMarker - Error:" + e.Message);
            }
        }

        private void PlacePhoneCall(string phoneNum)
        {
            try
            {
                // The "PHON" event is logged with the staff id and call id before the dialer
                // opens.
                parent.login.LogEventT("PHON", GlobalClass.staffId, call.CallId);

                Device.OpenUri(new Uri("tel:"+phoneNum));
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("PlacePhoneCall - Error:" + e.Message);
            }
        }

        /// <summary>
        /// Updates the page at once, before the server replies; IllHandleThis undoes this only if
        /// its request throws.
        /// </summary>
        private void cmdIllHandleThis_Click(object sender, EventArgs e)
        {
            cmdIllHandleThis.IsVisible = false;

            lblCallDetails_Handled_Label.IsVisible = true;
            lblCallDetails_Handled.IsVisible = true;
            lblCallDetails_HandledBy.IsVisible = true;

            lblCallDetails_Handled.Text = DateTime.Now.ToString("M/d/yyyy H:mm:ss");
            lblCallDetails_HandledBy.Text = GlobalClass.staffName;    // Handled by staff logged in

            IllHandleThis();
        }

        /// <summary>
        /// An async void method, so the catch here is the only place its errors are handled. IsBusy
        /// is cleared in finally whatever the outcome.
        /// </summary>
        async void IllHandleThis()
        {
            IsBusy = true;

            try
            {
                //http://localhost:9443/api/illHandleThis/243/1/1
                var callId = call.CallId;
                var resId = call.ResId;

                // The URL path is resident id, call id, then staff id. ConfigureAwait(true)
                // resumes on the captured context, so the control updates in the catch block run
                // there.
                JContainer results = await DataService.GetDataFromService("http://" + parent.login.masterAddress + "/api/illHandleThis/" + resId + "/" + callId + "/" + GlobalClass.staffId).ConfigureAwait(true);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // A reply with a status other than "OK" shows the server's message.
                    if (results["status"].ToString() != "OK")
                    {
                        DisplayAlert("BrareVia", results["message"].ToString(), "OK");
                    }
                });
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("IllHandleThis - Error:" + e.Message);

                // Puts the claim button and handled rows back to their unclaimed state.
                cmdIllHandleThis.IsVisible = true;
                lblCallDetails_Handled_Label.IsVisible = false;
                lblCallDetails_Handled.IsVisible = false;
                lblCallDetails_HandledBy.IsVisible = false;
                DisplayAlert("BrareVia", e.Message, "OK");
            } finally {

                IsBusy = false;
            }
        }

        /// <summary>
        /// Keeps the marker in line when the floor plan is resized, for example after the image
        /// loads or the screen rotates.
        /// </summary>
        private void imgCallDetails_FloorPlan_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                MoveMarker(Convert.ToDouble(call.floorPlanXPercent), Convert.ToDouble(call.floorPlanYPercent));
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("imgCallDetails_FloorPlan_SizeChanged - Error:" + ex.Message);
            }
        }

        /// <summary>
        /// The marker's own size is used in the offset, so its first real measurement also needs a
        /// reposition.
        /// </summary>
        private void imgMarker_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                MoveMarker(Convert.ToDouble(call.floorPlanXPercent), Convert.ToDouble(call.floorPlanYPercent));
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("imgMarker_SizeChanged - Error:" + ex.Message);
            }
        }
    }
}
