using System.Collections.Generic;
using ZEngineLib.CommunicationsManager;

namespace DriverCommunication
{
    /// <summary>
    /// A key as the driver reports it: HID usage page and usage id.
    /// </summary>
    public class KeyIdentified
    {
        public KeyIdentified(uint usagePage, uint usageID)
        {
            UsagePage = usagePage;
            UsageID = usageID;
        }

        public uint UsagePage { get; private set; }

        public uint UsageID { get; private set; }
    }

    /// <summary>
    /// Built-in key names for keys a device's own key name table does not list: the keyboard
    /// page (0x07) and the consumer page (0x0C) from the engine's HID checker tables, and the
    /// mouse button page (0x09).
    /// </summary>
    public static class HardcodedHIDNames
    {
        public const uint KeyboardPage = 0x07;
        private const uint ConsumerPage = 0x0C;
        private const uint MousePage = 0x09;

        /// <summary>
        /// Throws KeyNotFoundException for a page or usage without a name; the callers turn that
        /// into their "Reserved" name. Mouse buttons 1 to 7 are "Mouse Button n".
        /// </summary>
        public static string GetName(KeyIdentified key)
        {
            if (key.UsagePage == KeyboardPage || key.UsagePage == ConsumerPage)
                return HIDChecker.GetDictByPage((int)key.UsagePage)[(int)key.UsageID];
            if (key.UsagePage == MousePage && key.UsageID >= 1 && key.UsageID <= 7)
                return "Mouse Button " + key.UsageID;

            throw new KeyNotFoundException(string.Format("No name for page {0} usage {1}", key.UsagePage, key.UsageID));
        }
    }
}
