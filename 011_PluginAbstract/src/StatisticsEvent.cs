/*
 * Data classes for one statistics record, which is a timestamped trigger with hardware ID, HID,
 * page and press state, plus an EventArgs wrapper that carries such a record.
 */
using System;

namespace PluginAbstract
{
    public class StatisticsEvent
    {
        public StatisticsEvent()
        { }

        public StatisticsEvent(string genericName, int timeStamp, string hardwareId, int hid, int page, bool isPress)
        {
            GenericName = genericName; 
            TimeStamp = timeStamp;
            HardwareID = hardwareId;
            HID = hid;
            Page = page;
            IsPress = isPress;
        }

        /// <summary>
        /// Leaves HID and Page at 0 and IsPress false; no constructor sets CustomTriggerName.
        /// </summary>
        public StatisticsEvent(string genericName, int timeStamp, string hardwareId)
        {
            GenericName = genericName;
            TimeStamp = timeStamp;
            HardwareID = hardwareId;
        }

        public int TimeStamp { get; set; }
        public string HardwareID { get; set; }
        public int HID { get; set; }
        public int Page { get; set; }
        public string GenericName { get; set; }
        public string CustomTriggerName { get; set; }
        public bool IsPress { get; set; }
    }
    /// <summary>
    /// Holds the given record reference without copying it; Data returns that same object.
    /// </summary>
    public class StatisticsEventArgs : EventArgs
    {
        private readonly StatisticsEvent _data;

        public StatisticsEventArgs(StatisticsEvent data)
        {
            _data = data;
        }

        public StatisticsEvent Data
        {
            get { return _data; }
        }
    }
}
