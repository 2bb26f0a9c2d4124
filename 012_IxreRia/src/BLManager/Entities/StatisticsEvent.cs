using System;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Statistic event object.
    /// Life span = once recorded.
    /// No round robin as custome object.
    /// </summary>
    public class StatisticsEvent
    {
        /// <summary>
        /// controls class.
        /// </summary>
        private readonly bool _isCustomTrigger;

        /// <summary>
        /// This stays Guid.Empty unless the custom-trigger constructor is used. The counting
        /// methods use an empty ID to mean a plain control event.
        /// </summary>
        private readonly Guid _customTriggerID;

        /// <summary>
        /// Required;
        /// </summary>
        public StatisticsEvent()
        {
        }

        /// <summary>
        /// Normal ctor.
        /// </summary>
        /// <param name="_genericName">Name.</param>
        /// <param name="_timeStamp">Time.</param>
        /// <param name="_hardwareId">Hardware Id.</param>
        /// <param name="_hid">HID.</param>
        /// <param name="_page">Page.</param>
        /// <param name="_isPress">Is it mouse button press?</param>
        public StatisticsEvent(string _genericName, int _timeStamp, string _hardwareId, int _hid, int _page, bool _isPress)
        {
            // HardwareID, HID and Page must match the arguments later given to GetActivationCount
            // for this event to be counted.
            GenericName = _genericName;
            TimeStamp = _timeStamp;
            HardwareID = _hardwareId;
            HID = _hid;
            Page = _page;
            IsPress = _isPress;
            _isCustomTrigger = false;
        }

        /// <summary>
        /// Custome trigger.
        /// </summary>
        /// <param name="_genericName">Name.</param>
        /// <param name="_timeStamp">Time.</param>
        /// <param name="_hardwareId">Hardware Id.</param>
        /// <param name="customTriggerID">Trigger Id.</param>
        public StatisticsEvent(string _genericName, int _timeStamp, string _hardwareId, Guid customTriggerID)
        {
            // HID and Page are left at 0, so Save stores both as NULL for this kind of event.
            GenericName = _genericName;
            TimeStamp = _timeStamp;
            HardwareID = _hardwareId;
            // The ID field, not this flag, is what the counting methods use to tell trigger events
            // apart.
            _isCustomTrigger = true;
            _customTriggerID = customTriggerID;
        }

        /// <summary>
        /// Is the trigger cutom?
        /// </summary>
        public bool IsCustomTrigger
        {
            get
            {
                return _isCustomTrigger;
            }
        }

        /// <summary>
        /// Custom trigger ID.
        /// </summary>
        public Guid CustomTriggerID
        {
            get
            {
                return _customTriggerID;
            }
        }

        /// <summary>
        /// When.
        /// </summary>
        public int TimeStamp { get; set; }

        /// <summary>
        /// Hardware ID.
        /// </summary>
        public string HardwareID { get; set; }

        /// <summary>
        /// HID.
        /// </summary>
        public int HID { get; set; }

        /// <summary>
        /// Page.
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Control name.
        /// </summary>
        public string GenericName { get; set; }

        /// <summary>
        /// Custom trigger name.
        /// </summary>
        public string CustomTriggerName { get; set; }

        /// <summary>
        /// Type of action..
        /// </summary>
        public bool IsPress { get; set; }
    }
}
