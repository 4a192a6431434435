/*
 * Holds one call's fields for binding and turns its original call time into elapsed text such as
 * "5 minutes ago". The constructor stores the raw time and seeds CallTime from DisplayTime.
 * DisplayTime is recomputed on every read, but CallTime keeps its text until something assigns it
 * again, and only that setter raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace BrareVia
{
    public class CallViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing text for CallTime; it stays as computed at construction until the setter assigns
        /// a new value.
        /// </summary>
        private string callTime;

        public CallViewModel(string callTime)
        {
            OrigCallTime = callTime;
            // Must run after OrigCallTime is set, since DisplayTime parses it; a string
            // Convert.ToDateTime cannot parse throws FormatException here, in the constructor.
            this.callTime = DisplayTime;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string OrigCallTime { get; }

        /// <summary>
        /// The only property that announces changes; the other setters raise no event, so a bound
        /// view sees later edits to them only when it rebinds.
        /// </summary>
        public string CallTime
        {
            get { return callTime; }
            set
            {
                callTime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CallTime)));
            }
        }

        public string DisplayTime
        {
            get
            {
                var span = DateTime.Now - Convert.ToDateTime(OrigCallTime);
                // Convert.ToInt32 rounds to the nearest whole number, ties to even, instead of
                // truncating. A span of 90 minutes gives minutes 90 and hours round(1.5) = 2.
                var seconds = Convert.ToInt32(span.TotalSeconds);
                var minutes = Convert.ToInt32(span.TotalMinutes);
                var hours = Convert.ToInt32(span.TotalHours);

                // The thresholds test the rounded values: 59.4 s gives "59 seconds ago", but 59.6
                // s rounds to 60 and falls through to minutes round(0.99) = 1, "1 minute ago".
                if (seconds < 60)
                {
                    // The plural "s" is added only above 1, so a count of 1 reads "1 second ago".
                    return seconds.ToString() + " second" + ((seconds > 1) ? "s" : "") + " ago";
                }
                else if (minutes < 60)
                {
                    return minutes.ToString() + " minute" + ((minutes > 1) ? "s" : "") + " ago";
                }
                // There is no day unit, so after a day the text keeps counting hours, e.g. 30
                // hours gives "30 hours ago".
                return hours.ToString() + " hour" + ((hours > 1) ? "s" : "") + " ago";
            }
        }

        public string CallId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Location { get; set; }
        public string LocationVisible { get; set; }
        public string ItemColor { get; set; }
        public string IconImage { get; set; }
        public string DisplayCloseButton { get; set; }
        public int ResId { get; set; }
        public string Silenced { get; set; }
        public string Reset { get; set; }
        public string Suite { get; set; }
        public string Resident { get; set; }
        public string PhoneNum { get; set; }
        public string Notes { get; set; }
        public string ContactType { get; set; }
        public string Handled { get; set; }
        public string HandledBy { get; set; }
        public string IllHandlePerson { get; set; }
        public string IllHandleVisible { get; set; }
        public string Photo { get; set; }

        public long addr1 { get; set; }
        public long addr2 { get; set; }
        public int callType { get; set; }
        public long deviceId { get; set; }
        public int floorPlanId { get; set; }
        public string floorPlanName { get; set; }
        public decimal floorPlanX { get; set; }
        public decimal floorPlanY { get; set; }
        public decimal floorPlanXPercent { get; set; }
        public decimal floorPlanYPercent { get; set; }
    }
}
