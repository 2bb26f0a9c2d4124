/*
 * Validates and names HID key codes for three pages held in named constants: standard keys,
 * multimedia keys and mouse buttons. The static constructor builds the standard and multimedia
 * code-to-name tables once, plus a page-to-name table with translated labels; the lookup methods
 * then only read them. Standard and multimedia codes are checked by table membership, while mouse
 * codes have no table and are accepted only by IsValid, as a fixed range. One code can appear in
 * both tables, and GetPage resolves such overlaps by preferring the standard page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Localization;

namespace ZEngineLib.CommunicationsManager
{
    public static class HIDChecker
    {
        #region Static

        private const int MMPage = 0x0c;
        private const int StandardPage = 0x07;
        private const int MousePage = 0x09;

        /// <summary>
        /// Keyed by HID code within a page; values are display names.
        /// </summary>
        private static readonly Dictionary<int, String> standard;
        private static readonly Dictionary<int, String> multimedia;
        private static readonly Dictionary<int, String> pageToName;

        /// <summary>
        /// Runs once before first use of the class. Translation happens here, so the labels keep
        /// the language active at that moment. A duplicate key in either builder makes
        /// Dictionary.Add throw, which fails type initialization and makes every later access to
        /// the class throw TypeInitializationException.
        /// </summary>
        static HIDChecker()
        {
            standard = ConstructStandard();
            multimedia = ConstructMM();
            pageToName = new Dictionary<int, string>();
            pageToName.Add(StandardPage, new LString("{b6aa0b6a-70c6-4f7d-9e2a-a2d33af63af1}", "Standard").Translated);
            pageToName.Add(MMPage, new LString("{ac445d4c-403a-42ca-8e35-c451e15aa0d4}", "Multimedia").Translated);
            pageToName.Add(MousePage, new LString("18dc05e4-4088-416c-9673-8c45cd754570", "Mouse").Translated);
        }

        /// <summary>
        /// These properties return the live tables, so a caller that adds or removes entries
        /// changes validation for the whole process.
        /// </summary>
        public static Dictionary<int, string> Standard
        {
            get { return standard; }
        }

        public static Dictionary<int, string> Multimedia
        {
            get { return multimedia; }
        }

        public static Dictionary<int, string> PageToName
        {
            get { return pageToName; }
        }

        /// <summary>
        /// Returns the table for the multimedia or standard page; the mouse page and any unknown
        /// page get null, so callers must check before use.
        /// </summary>
        public static Dictionary<int, string> GetDictByPage(int page)
        {
            if (page == MMPage)
                return multimedia;
            else if (page == StandardPage)
                return standard;
            else
                return null;
        }

        /// <summary>
        /// Multimedia and standard pages check table membership, and the mouse page accepts codes
        /// 0x01 through 0x07 inclusive. Examples: (0x04, standard) is true, (0x03, mouse) is true,
        /// (0x08, mouse) is false, and (0xE9, standard) is false because that code exists only in
        /// the multimedia table.
        /// </summary>
        public static bool IsValid(int hid, int page)
        {
            if (page == MMPage)
            {
                if (multimedia.ContainsKey(hid))
                    return true;
            }
            else if (page == StandardPage)
            {
                if (standard.ContainsKey(hid))
                    return true;
            }
            else if (page == MousePage && hid >= 0x01 && hid <= 0x07)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches the standard table first, so a code in both resolves to the standard page: 0xE2
        /// is in both tables and returns StandardPage, while 0xE9, only multimedia, returns MMPage.
        /// A code in neither throws a plain Exception with a translated message.
        /// </summary>
        public static UInt32 GetPage(int hid)
        {
            if (standard.ContainsKey(hid))
                return StandardPage;
            else if (multimedia.ContainsKey(hid))
                return MMPage;
            else
                throw new Exception(new LString("{4467e93c-6d95-4d41-b8c3-dc23b68c67ee}", "Invalid hid").Translated);
        }

        /// <summary>
        /// Matches IsValid for the standard and multimedia pages, but returns false for the mouse
        /// page even for codes 0x01 through 0x07.
        /// </summary>
        public static bool CheckHID(int page, int hid)
        {
            if (page == StandardPage)
            {
                return CheckHID(standard, hid);
            }

            if (page == MMPage)
            {
                return CheckHID(multimedia, hid);
            }
            else
                return false;
        }

        /// <summary>
        /// The parameter named standard receives whichever table the caller passes, not necessarily
        /// the standard one.
        /// </summary>
        private static bool CheckHID(Dictionary<int, String> standard, int hid)
        {
            if (standard.ContainsKey(hid))
                return true;

            return false;
        }

        /// <summary>
        /// Builds a new multimedia table on each call; these public builders do not touch the
        /// cached fields.
        /// </summary>
        public static Dictionary<int, String> ConstructMM()
        {
            Dictionary<int, String> f = new Dictionary<int, string>();
            f.Add(0xE2, "Mute");
            f.Add(0xE9, new LString("{951b9a6f-5add-44ee-8559-7dffcfcc7c55}", "Volume Up").Translated);
            f.Add(0xEA, new LString("{63e32ee2-aa58-4af5-bf52-19c46b71d3a8}", "Volume Down").Translated);
            f.Add(0xCD, new LString("{8475f720-e42e-437c-acba-13a97ffbe064}", "Play/Pause").Translated);
            f.Add(0xB5, new LString("{1d661e41-435f-4d65-964d-e01e9f715997}", "Next Track").Translated);
            f.Add(0xB6, new LString("{b5f5d9b9-7c6b-4a0f-9144-fa4dbb3624d6}", "Previous Track").Translated);

            return f;
        }

        /// <summary>
        /// Builds a new standard table on each call. Several keys have a second code with a _2 to
        /// _5 suffix, such as KEY_ENTER at 0x28 and KEY_ENTER_2 at 0x86, so one key name can
        /// validate under more than one code. Each code may appear only once, because Add throws
        /// ArgumentException on a repeated key.
        /// </summary>
        public static Dictionary<int, String> ConstructStandard()
        {
            Dictionary<int, String> f = new Dictionary<int, string>();
            f.Add(0x04, "KEY_A");
            f.Add(0x05, "KEY_B");
            f.Add(0x06, "KEY_C");
            f.Add(0x07, "KEY_D");
            f.Add(0x08, "KEY_E");
            f.Add(0x09, "KEY_F");
            f.Add(0x0a, "KEY_G");
            f.Add(0x0b, "KEY_H");
            f.Add(0x0c, "KEY_I");
            f.Add(0x0d, "KEY_J");
            f.Add(0x0e, "KEY_K");
            f.Add(0x0f, "KEY_L");
            f.Add(0x10, "KEY_M"); f.Add(0x11, "KEY_N");
            f.Add(0x12, "KEY_O"); f.Add(0x13, "KEY_P"); f.Add(0x14, "KEY_Q"); f.Add(0x15, "KEY_R"); f.Add(0x16, "KEY_S");
            f.Add(0x17, "KEY_T"); f.Add(0x18, "KEY_U"); f.Add(0x19, "KEY_V"); f.Add(0x1a, "KEY_W"); f.Add(0x1b, "KEY_X");
            f.Add(0x1c, "KEY_Y"); f.Add(0x1d, "KEY_Z"); f.Add(0x1e, "KEY_1"); f.Add(0x1f, "KEY_2"); f.Add(0x20, "KEY_3");
            f.Add(0x21, "KEY_4"); f.Add(0x22, "KEY_5"); f.Add(0x23, "KEY_6"); f.Add(0x24, "KEY_7"); f.Add(0x25, "KEY_8");
            f.Add(0x26, "KEY_9");
            f.Add(0x27, "KEY_0");
            f.Add(0x28, "KEY_ENTER"); f.Add(0x86, "KEY_ENTER_2");
            f.Add(0x29, "KEY_ESCAPE");
            f.Add(0x2a, "KEY_BACKSPACE"); f.Add(0x6d, "KEY_BACKSPACE_2");
            f.Add(0x2b, "KEY_TAB");
            f.Add(0x2c, "KEY_SPACE"); f.Add(0x76, "KEY_SPACE_2"); f.Add(0x77, "KEY_SPACE_3"); f.Add(0x70, "KEY_SPACE_4"); f.Add(0x75, "KEY_SPACE_5"); f.Add(0x2d, "KEY_MINUS"); f.Add(0x2e, "KEY_EQUAL");
            f.Add(0x2f, "KEY_LEFTBRACKET");
            f.Add(0x30, "KEY_RIGHTBRACKET");
            f.Add(0x31, "KEY_BKSLASH");
            f.Add(0x32, "KEY_NONUS_TILDA");
            f.Add(0x33, "KEY_SEMICOLON");
            f.Add(0x34, "KEY_QUOTE");
            f.Add(0x35, "KEY_TILDA");
            f.Add(0x36, "KEY_LEFTANGLE");
            f.Add(0x37, "KEY_RIGHTANGLE");
            f.Add(0x38, "KEY_SLASH");
            f.Add(0x39, "KEY_CAPSLOCK");
            f.Add(0x3a, "KEY_F1"); f.Add(0x3b, "KEY_F2");
            f.Add(0x3c, "KEY_F3");

            f.Add(0x3d, "KEY_F4"); f.Add(0x3e, "KEY_F5"); f.Add(0x3f, "KEY_F6");

            f.Add(0x40, "KEY_F7");
            f.Add(0x41, "KEY_F8");
            f.Add(0x42, "KEY_F9");
            f.Add(0x43, "KEY_F10");
            f.Add(0x44, "KEY_F11");
            f.Add(0x45, "KEY_F12");
            f.Add(0x46, "KEY_PRINTSCREEN"); f.Add(0x47, "KEY_SCROLL_LOCK"); f.Add(0x48, "KEY_PAUSE"); f.Add(0x49, "KEY_INSERT");
            f.Add(0x4a, "KEY_HOME");
            f.Add(0x4b, "KEY_PAGEUP");
            f.Add(0x4c, "KEY_DELETE");
            f.Add(0x4d, "KEY_END");
            f.Add(0x4e, "KEY_PAGEDOWN");
            f.Add(0x4f, "KEY_RIGHTARROW"); f.Add(0x6a, "KEY_RIGHTARROW_2");
            f.Add(0x50, "KEY_LEFTARROW"); f.Add(0x69, "KEY_LEFTARROW_2");
            f.Add(0x51, "KEY_DOWNARROW");
            f.Add(0x52, "KEY_UPARROW");
            f.Add(0x53, "KEY_NUMLOCK");
            f.Add(0x54, "KEY_NUMSLASH");
            f.Add(0x55, "KEY_NUMSTAR");
            f.Add(0x56, "KEY_NUMMINUS");
            f.Add(0x57, "KEY_NUMPLUS"); f.Add(0x87, "KEY_NUMPLUS_2");
            f.Add(0x58, "KEY_NUMENTER"); f.Add(0x88, "KEY_NUMENTER_2");
            f.Add(0x59, "KEY_NUM1"); f.Add(0x5a, "KEY_NUM2"); f.Add(0x5b, "KEY_NUM3"); f.Add(0x5c, "KEY_NUM4"); f.Add(0x5d, "KEY_NUM5");
            f.Add(0x5e, "KEY_NUM6");
            f.Add(0x5f, "KEY_NUM7");
            f.Add(0x60, "KEY_NUM8");
            f.Add(0x61, "KEY_NUM9");
            f.Add(0x62, "KEY_NUMINSERT"); f.Add(0x73, "KEY_NUMINSERT_2");
            f.Add(0x63, "KEY_NUMDOT");
            f.Add(0x64, "KEY_NONUSVERT_LINE");
            f.Add(0x65, "KEY_APPLICATION");
            f.Add(0x68, "KEY_BARLOCK");
            f.Add(0x6C, "KEY_TIPS");
            f.Add(0x6B, "KEY_PADLOCK");
            f.Add(0xe0, "KEY_LEFTCTRL");
            f.Add(0xe1, "KEY_LEFTSHIFT");
            f.Add(0x80, "KEY_LEFTSHIFT_2");
            f.Add(0xe2, "KEY_LEFTALT");
            f.Add(0xe3, "KEY_LEFTWIN");
            f.Add(0xe4, "KEY_RIGHTCTRL");
            f.Add(0xe5, "KEY_RIGHTSHIFT"); f.Add(0x7f, "KEY_RIGHTSHIFT_2");
            f.Add(0xe6, "KEY_RIGHTALT");
            f.Add(0xe7, "KEY_RIGHTWIN");
            f.Add(0x90, "KEY_BASE1"); f.Add(0x91, "KEY_BASE2"); f.Add(0x92, "KEY_BASE3"); f.Add(0x93, "KEY_BASE4"); f.Add(0x94, "KEY_BASE5"); f.Add(0x95, "KEY_BASE6"); f.Add(0x96, "KEY_BASE7"); f.Add(0x97, "KEY_BASE8"); f.Add(0x98, "KEY_SPECIAL1"); f.Add(0x99, "KEY_SPECIAL2"); f.Add(0x9a, "KEY_SPECIAL3"); f.Add(0x9b, "KEY_RECORD");
            return f;
        }

        #endregion
    }
}
