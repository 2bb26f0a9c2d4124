using System.Collections.Generic;
using Localization;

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
    /// page (0x07), the consumer page (0x0C) and the mouse button page (0x09). The keyboard and
    /// consumer names are those of the engine's HID checker tables.
    /// </summary>
    public static class HardcodedHIDNames
    {
        public const uint KeyboardPage = 0x07;
        public const uint ConsumerPage = 0x0C;
        public const uint MousePage = 0x09;

        private static readonly Dictionary<uint, string> keyboard = new Dictionary<uint, string>
        {
            {0x04, "KEY_A"}, {0x05, "KEY_B"}, {0x06, "KEY_C"}, {0x07, "KEY_D"}, {0x08, "KEY_E"}, {0x09, "KEY_F"},
            {0x0a, "KEY_G"}, {0x0b, "KEY_H"}, {0x0c, "KEY_I"}, {0x0d, "KEY_J"}, {0x0e, "KEY_K"}, {0x0f, "KEY_L"},
            {0x10, "KEY_M"}, {0x11, "KEY_N"}, {0x12, "KEY_O"}, {0x13, "KEY_P"}, {0x14, "KEY_Q"}, {0x15, "KEY_R"},
            {0x16, "KEY_S"}, {0x17, "KEY_T"}, {0x18, "KEY_U"}, {0x19, "KEY_V"}, {0x1a, "KEY_W"}, {0x1b, "KEY_X"},
            {0x1c, "KEY_Y"}, {0x1d, "KEY_Z"}, {0x1e, "KEY_1"}, {0x1f, "KEY_2"}, {0x20, "KEY_3"}, {0x21, "KEY_4"},
            {0x22, "KEY_5"}, {0x23, "KEY_6"}, {0x24, "KEY_7"}, {0x25, "KEY_8"}, {0x26, "KEY_9"}, {0x27, "KEY_0"},
            {0x28, "KEY_ENTER"}, {0x86, "KEY_ENTER_2"}, {0x29, "KEY_ESCAPE"}, {0x2a, "KEY_BACKSPACE"},
            {0x6d, "KEY_BACKSPACE_2"}, {0x2b, "KEY_TAB"}, {0x2c, "KEY_SPACE"}, {0x76, "KEY_SPACE_2"},
            {0x77, "KEY_SPACE_3"}, {0x70, "KEY_SPACE_4"}, {0x75, "KEY_SPACE_5"}, {0x2d, "KEY_MINUS"},
            {0x2e, "KEY_EQUAL"}, {0x2f, "KEY_LEFTBRACKET"}, {0x30, "KEY_RIGHTBRACKET"}, {0x31, "KEY_BKSLASH"},
            {0x32, "KEY_NONUS_TILDA"}, {0x33, "KEY_SEMICOLON"}, {0x34, "KEY_QUOTE"}, {0x35, "KEY_TILDA"},
            {0x36, "KEY_LEFTANGLE"}, {0x37, "KEY_RIGHTANGLE"}, {0x38, "KEY_SLASH"}, {0x39, "KEY_CAPSLOCK"},
            {0x3a, "KEY_F1"}, {0x3b, "KEY_F2"}, {0x3c, "KEY_F3"}, {0x3d, "KEY_F4"}, {0x3e, "KEY_F5"},
            {0x3f, "KEY_F6"}, {0x40, "KEY_F7"}, {0x41, "KEY_F8"}, {0x42, "KEY_F9"}, {0x43, "KEY_F10"},
            {0x44, "KEY_F11"}, {0x45, "KEY_F12"}, {0x46, "KEY_PRINTSCREEN"}, {0x47, "KEY_SCROLL_LOCK"},
            {0x48, "KEY_PAUSE"}, {0x49, "KEY_INSERT"}, {0x4a, "KEY_HOME"}, {0x4b, "KEY_PAGEUP"},
            {0x4c, "KEY_DELETE"}, {0x4d, "KEY_END"}, {0x4e, "KEY_PAGEDOWN"}, {0x4f, "KEY_RIGHTARROW"},
            {0x6a, "KEY_RIGHTARROW_2"}, {0x50, "KEY_LEFTARROW"}, {0x69, "KEY_LEFTARROW_2"},
            {0x51, "KEY_DOWNARROW"}, {0x52, "KEY_UPARROW"}, {0x53, "KEY_NUMLOCK"}, {0x54, "KEY_NUMSLASH"},
            {0x55, "KEY_NUMSTAR"}, {0x56, "KEY_NUMMINUS"}, {0x57, "KEY_NUMPLUS"}, {0x87, "KEY_NUMPLUS_2"},
            {0x58, "KEY_NUMENTER"}, {0x88, "KEY_NUMENTER_2"}, {0x59, "KEY_NUM1"}, {0x5a, "KEY_NUM2"},
            {0x5b, "KEY_NUM3"}, {0x5c, "KEY_NUM4"}, {0x5d, "KEY_NUM5"}, {0x5e, "KEY_NUM6"}, {0x5f, "KEY_NUM7"},
            {0x60, "KEY_NUM8"}, {0x61, "KEY_NUM9"}, {0x62, "KEY_NUMINSERT"}, {0x73, "KEY_NUMINSERT_2"},
            {0x63, "KEY_NUMDOT"}, {0x64, "KEY_NONUSVERT_LINE"}, {0x65, "KEY_APPLICATION"}, {0x68, "KEY_BARLOCK"},
            {0x6C, "KEY_TIPS"}, {0x6B, "KEY_PADLOCK"}, {0xe0, "KEY_LEFTCTRL"}, {0xe1, "KEY_LEFTSHIFT"},
            {0x80, "KEY_LEFTSHIFT_2"}, {0xe2, "KEY_LEFTALT"}, {0xe3, "KEY_LEFTWIN"}, {0xe4, "KEY_RIGHTCTRL"},
            {0xe5, "KEY_RIGHTSHIFT"}, {0x7f, "KEY_RIGHTSHIFT_2"}, {0xe6, "KEY_RIGHTALT"}, {0xe7, "KEY_RIGHTWIN"},
            {0x90, "KEY_BASE1"}, {0x91, "KEY_BASE2"}, {0x92, "KEY_BASE3"}, {0x93, "KEY_BASE4"},
            {0x94, "KEY_BASE5"}, {0x95, "KEY_BASE6"}, {0x96, "KEY_BASE7"}, {0x97, "KEY_BASE8"},
            {0x98, "KEY_SPECIAL1"}, {0x99, "KEY_SPECIAL2"}, {0x9a, "KEY_SPECIAL3"}, {0x9b, "KEY_RECORD"},
        };

        private static readonly Dictionary<uint, string> consumer = new Dictionary<uint, string>
        {
            {0xE2, "Mute"},
            {0xE9, new LString("{951b9a6f-5add-44ee-8559-7dffcfcc7c55}", "Volume Up").Translated},
            {0xEA, new LString("{63e32ee2-aa58-4af5-bf52-19c46b71d3a8}", "Volume Down").Translated},
            {0xCD, new LString("{8475f720-e42e-437c-acba-13a97ffbe064}", "Play/Pause").Translated},
            {0xB5, new LString("{1d661e41-435f-4d65-964d-e01e9f715997}", "Next Track").Translated},
            {0xB6, new LString("{b5f5d9b9-7c6b-4a0f-9144-fa4dbb3624d6}", "Previous Track").Translated},
        };

        /// <summary>
        /// Throws KeyNotFoundException for a page or usage without a name; the callers turn that
        /// into their "Reserved" name. Mouse buttons 1 to 7 are "Mouse Button n".
        /// </summary>
        public static string GetName(KeyIdentified key)
        {
            if (key.UsagePage == KeyboardPage)
                return keyboard[key.UsageID];
            if (key.UsagePage == ConsumerPage)
                return consumer[key.UsageID];
            if (key.UsagePage == MousePage && key.UsageID >= 1 && key.UsageID <= 7)
                return "Mouse Button " + key.UsageID;

            throw new KeyNotFoundException(string.Format("No name for page {0} usage {1}", key.UsagePage, key.UsageID));
        }
    }
}
