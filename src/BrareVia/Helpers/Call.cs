/*
 * Holds one call record as a flat set of settable properties: identity and display text, device
 * and address numbers, resident and contact details, handling state and a floor plan position. No
 * property checks or derives another, so callers must keep related values consistent themselves.
 */
namespace BrareVia
{
    class Call
    {
        #region Instance Properties
        public string id { get; set; }
        public int resId { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public string callTime { get; set; }
        public bool displayCloseButton { get; set; }
        public string iconColor { get; set; }
        public string iconImage { get; set; }
        public long addr1 { get; set; }
        public long addr2 { get; set; }
        public int callType { get; set; }
        public string contactType { get; set; }
        public int priority { get; set; }
        public long deviceId { get; set; }
        public string location { get; set; }
        /// <summary>
        /// silenced and reset are strings, unlike the bool displayCloseButton, so their values are
        /// whatever text callers assign.
        /// </summary>
        public string silenced { get; set; }
        public string reset { get; set; }
        public string suite { get; set; }
        public string resident { get; set; }
        public string phoneNum { get; set; }
        public string notes { get; set; }
        public string handled { get; set; }
        public string handledBy { get; set; }
        public string photo { get; set; }
        public int floorPlanId { get; set; }
        public string floorPlanName { get; set; }
        public decimal floorPlanX { get; set; }
        public decimal floorPlanY { get; set; }
        /// <summary>
        /// The percent pair is stored beside the absolute pair above and is never computed from it
        /// here.
        /// </summary>
        public decimal floorPlanXPercent { get; set; }
        public decimal floorPlanYPercent { get; set; }
        public string callResidents { get; set; }
        #endregion
    }
}
