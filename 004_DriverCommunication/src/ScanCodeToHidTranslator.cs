/*
 * Translates keyboard scan-code byte sequences into HID page and usage pairs and back, using two
 * dictionaries that are filled once when a translator is constructed. PopulateTable registers
 * every pair through Add, which keeps only the first mapping seen for a given scan code and,
 * separately, for a given HID code, so the order of the table lines decides which pair wins in
 * each direction. GetHid matches a whole byte sequence against the forward table, while
 * GetScanCode looks up page 0x07 usages in the reverse table and returns only the first byte. The
 * nested ScanCode and HIDCode types supply the equality and hashing both dictionaries depend on.
 */
using System;
using System.Collections.Generic;

namespace DriverCommunication
{
    public class ScanCodeToHIDTranslator
    {
        /// <summary>
        /// The constructor is public, so besides the shared Instance any caller can build a
        /// separate translator, and each one builds its own pair of tables.
        /// </summary>
        public ScanCodeToHIDTranslator()
        {

            // Passing the readonly fields as out arguments is allowed only inside a constructor;
            // it replaces the empty dictionaries created by the field initializers with the filled
            // ones.
            PopulateTable(out translationTable, out reverseTranslationTable);
        }

        /// <summary>
        /// Creates the shared translator on first access and returns that same object on every
        /// later access.
        /// </summary>
        public static ScanCodeToHIDTranslator Instance
        {
            get
            {
                if (instance == null) instance = new ScanCodeToHIDTranslator();
                return instance;
            }
        }

        /// <summary>
        /// Returns true only for a list holding exactly one byte equal to 0xE0; an empty list, a
        /// longer list such as {0xE0, 0x5E}, or a single 0xE1 all return false, and a null list
        /// throws.
        /// </summary>
        public bool IsValidStart(List<byte> checkWhat)
        {
            if (checkWhat.Count == 1 && checkWhat[0] == 0xE0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns null when the exact sequence is absent, so a partial multi-byte code such as
        /// {0xE1, 0x1D} yields null even though a six-byte code starting with those bytes is
        /// registered.
        /// </summary>
        public HIDCode GetHid(List<byte> checkWhat)
        {
            // ToArray copies the list, so later changes to the caller's list do not reach the key
            // used for the lookup.
            var tmp = new ScanCode(checkWhat.ToArray());
            // The match uses ScanCode.Equals, which compares length and then every byte, so {0xE0,
            // 0x1C} and {0x1C} are different keys.
            if (translationTable.ContainsKey(tmp))
            {
                return translationTable[tmp];
            }

            return null;
        }

        /// <summary>
        /// Builds both tables in locals and only assigns them to the out parameters at the end.
        /// Because Add ignores a key that is already present, later lines never overwrite earlier
        /// ones; reordering lines changes which scan code a HID usage maps back to and which usage
        /// a scan code translates to.
        /// </summary>
        private void PopulateTable(out Dictionary<ScanCode, HIDCode> to,
                                   out Dictionary<HIDCode, ScanCode> from)
        {
            var tmpTo = new Dictionary<ScanCode, HIDCode>();
            var tmpFrom = new Dictionary<HIDCode, ScanCode>();

            // The first three entries use page 0x01; most of the table below uses page 0x07, and a
            // later block uses page 0x0C.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x5e}), new HIDCode(0x01, 0x81));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x5f}), new HIDCode(0x01, 0x82));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x63}), new HIDCode(0x01, 0x83));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x1E}), new HIDCode(0x07, 0x04));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x30}), new HIDCode(0x07, 0x05));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x2E}), new HIDCode(0x07, 0x06));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x20}), new HIDCode(0x07, 0x07));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x12}), new HIDCode(0x07, 0x08));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x21}), new HIDCode(0x07, 0x09));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x22}), new HIDCode(0x07, 0x0A));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x23}), new HIDCode(0x07, 0x0B));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{23}), new HIDCode(0x07, 0x0C));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x24}), new HIDCode(0x07, 0x0D));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x25}), new HIDCode(0x07, 0x0E));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x26}), new HIDCode(0x07, 0x0F));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x32}), new HIDCode(0x07, 0x10));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x31}), new HIDCode(0x07, 0x11));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x18}), new HIDCode(0x07, 0x12));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x19}), new HIDCode(0x07, 0x13));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x10}), new HIDCode(0x07, 0x14));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x13}), new HIDCode(0x07, 0x15));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x1f}), new HIDCode(0x07, 0x16));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x14}), new HIDCode(0x07, 0x17));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x16}), new HIDCode(0x07, 0x18));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x2f}), new HIDCode(0x07, 0x19));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x11}), new HIDCode(0x07, 0x1A));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x2d}), new HIDCode(0x07, 0x1B));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x15}), new HIDCode(0x07, 0x1C));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x2c}), new HIDCode(0x07, 0x1D));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x02}), new HIDCode(0x07, 0x1E));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x03}), new HIDCode(0x07, 0x1F));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x04}), new HIDCode(0x07, 0x20));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x05}), new HIDCode(0x07, 0x21));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x06}), new HIDCode(0x07, 0x22));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x07}), new HIDCode(0x07, 0x23));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x08}), new HIDCode(0x07, 0x24));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x09}), new HIDCode(0x07, 0x25));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0a}), new HIDCode(0x07, 0x26));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0b}), new HIDCode(0x07, 0x27));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x1c}), new HIDCode(0x07, 0x28));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x01}), new HIDCode(0x07, 0x29));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0e}), new HIDCode(0x07, 0x2A));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0f}), new HIDCode(0x07, 0x2B));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x39}), new HIDCode(0x07, 0x2C));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0c}), new HIDCode(0x07, 0x2D));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0d}), new HIDCode(0x07, 0x2E));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x1a}), new HIDCode(0x07, 0x2F));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x1b}), new HIDCode(0x07, 0x30));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x2b}), new HIDCode(0x07, 0x31));
            // Scan code 0x2b was already registered on the line above, so this line adds nothing
            // to the forward table: 0x2b still translates to usage 0x31. It does add a reverse
            // entry, so usage 0x32 maps back to 0x2b.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x2b}), new HIDCode(0x07, 0x32));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x27}), new HIDCode(0x07, 0x33));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x28}), new HIDCode(0x07, 0x34));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x29}), new HIDCode(0x07, 0x35));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x33}), new HIDCode(0x07, 0x36));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x34}), new HIDCode(0x07, 0x37));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x35}), new HIDCode(0x07, 0x38));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x3a}), new HIDCode(0x07, 0x39));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x3b}), new HIDCode(0x07, 0x3a));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x3c}), new HIDCode(0x07, 0x3b));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x3d}), new HIDCode(0x07, 0x3c));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x3e}), new HIDCode(0x07, 0x3d));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x3f}), new HIDCode(0x07, 0x3e));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x40}), new HIDCode(0x07, 0x3f));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x41}), new HIDCode(0x07, 0x40));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x42}), new HIDCode(0x07, 0x41));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x43}), new HIDCode(0x07, 0x42));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x44}), new HIDCode(0x07, 0x43));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x57}), new HIDCode(0x07, 0x44));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x58}), new HIDCode(0x07, 0x45));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xE0, 0x37}), new HIDCode(0x07, 0x46));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x46}), new HIDCode(0x07, 0x47));
            // Three scan sequences are registered for usage 0x48. Only this first one becomes the
            // reverse mapping, so GetScanCode(0x48) returns 0xE0, the first byte of {0xE0, 0x46}.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x46}), new HIDCode(0x07, 0x48));//Ctrl+Break
            // This second sequence for usage 0x48 enters only the forward table, because the
            // reverse key for 0x48 is already taken.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[] {0xE0, 0xC6}), new HIDCode(0x07, 0x48));//Ctrl+Break

            // A six-byte sequence is matched only when GetHid receives all six bytes in one list;
            // it also enters only the forward table.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[] { 0xe1, 0x1d, 0x45, 0xe1, 0x9d, 0xc5 }), new HIDCode(0x07, 0x48));

            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x52}), new HIDCode(0x07, 0x49));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x47}), new HIDCode(0x07, 0x4A));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x49}), new HIDCode(0x07, 0x4B));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x53}), new HIDCode(0x07, 0x4C));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x4f}), new HIDCode(0x07, 0x4D));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x51}), new HIDCode(0x07, 0x4E));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x4d}), new HIDCode(0x07, 0x4F));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x4b}), new HIDCode(0x07, 0x50));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x50}), new HIDCode(0x07, 0x51));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x48}), new HIDCode(0x07, 0x52));
            // The single byte {0x45} and the pair {0x45, 0x1D} further down are different keys,
            // since equality compares length first.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x45}), new HIDCode(0x07, 0x53));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x35}), new HIDCode(0x07, 0x54));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x37}), new HIDCode(0x07, 0x55));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x4a}), new HIDCode(0x07, 0x56));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x4e}), new HIDCode(0x07, 0x57));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x1c}), new HIDCode(0x07, 0x58));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x4f}), new HIDCode(0x07, 0x59));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x50}), new HIDCode(0x07, 0x5A));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x51}), new HIDCode(0x07, 0x5B));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x4b}), new HIDCode(0x07, 0x5C));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x4c}), new HIDCode(0x07, 0x5D));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x4d}), new HIDCode(0x07, 0x5E));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x47}), new HIDCode(0x07, 0x5F));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x48}), new HIDCode(0x07, 0x60));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x49}), new HIDCode(0x07, 0x61));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x52}), new HIDCode(0x07, 0x62));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x53}), new HIDCode(0x07, 0x63));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x56}), new HIDCode(0x07, 0x64));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x5d}), new HIDCode(0x07, 0x65));
            // This is the first {0x0} entry, so byte 0x00 translates forward to usage 0x66. Every
            // later {0x0} line below adds only a reverse mapping to usage 0x66's key, and none of
            // them changes the forward result.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x66));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x59}), new HIDCode(0x07, 0x67));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x5d}), new HIDCode(0x07, 0x68));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x5e}), new HIDCode(0x07, 0x69));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x5f}), new HIDCode(0x07, 0x6A));
            // Each of these usages maps back to the one-byte code {0x0}, so GetScanCode returns 0
            // for them, the same value it returns when a usage is not registered at all.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x6B));//F13
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x6C));//F14
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x6D));//F15
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x6E));//F16
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x6F));//F17
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x70));//F18
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x71));//F19
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x72));//F20
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x73));//F21
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x74));//F22
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x75));//F23
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x76));//F24
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x77));//Execute
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x78));//help
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x79));//menu
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x7A));//select
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x7B));//stop
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x7C));//again
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x7D));//undo
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x7E));//cut
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x7F));//copy
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x80));//paste
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x81));//find
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x82));//mute
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x83));//volume up
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x84));//volume down
            // The byte array is written as decimal 126 here instead of hex; only the byte value
            // matters to the key.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{126}), new HIDCode(0x07, 0x85));//comma
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x86));//equal sign
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x73}), new HIDCode(0x07, 0x87));//international 1
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x70}), new HIDCode(0x07, 0x88));//international 2
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x7d}), new HIDCode(0x07, 0x89));//international 3
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x79}), new HIDCode(0x07, 0x8A));//international 4
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x7b}), new HIDCode(0x07, 0x8B));//international 5
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x5c}), new HIDCode(0x07, 0x8C));//international 6
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x8D));//international 7
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x8E));//international 8
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x8F));//international 9
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xF2}), new HIDCode(0x07, 0x90));//LANG 1
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xF1}), new HIDCode(0x07, 0x91));//LANG 2
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x78}), new HIDCode(0x07, 0x92));//LANG 3
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x77}), new HIDCode(0x07, 0x93));//LANG 4
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x76}), new HIDCode(0x07, 0x94));//LANG 5
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x95));//LANG 6
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x96));//LANG 7
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x97));//LANG 8
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x98));//LANG 9
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x99));//Allternate Erase
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x9A));//SysReqAttention
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x9B));//Cancel
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x9C));//Clear
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x9D));//Prior
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x9E));//return
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0x9F));//separator
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0xA0));//out
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0xA1));//oper
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0xA2));//clear/again
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0xA3));//CrSelProps
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x0}), new HIDCode(0x07, 0xA4));//ExSel

            // Usages 0xE0 to 0xE7 follow directly after 0xA4 in this table; usages between them
            // get no entry and translate back to 0.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x1d}), new HIDCode(0x07, 0xe0));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x2a}), new HIDCode(0x07, 0xe1));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x38}), new HIDCode(0x07, 0xe2));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xE0, 0x5b}), new HIDCode(0x07, 0xe3));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x1d}), new HIDCode(0x07, 0xe4));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x36}), new HIDCode(0x07, 0xe5));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x38}), new HIDCode(0x07, 0xe6));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x5c}), new HIDCode(0x07, 0xe7));

            // From here on the entries use page 0x0C, which GetScanCode never queries because it
            // always builds page 0x07 codes; these pairs are reachable only forward through
            // GetHid.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x19}), new HIDCode(0x0C, 0xB5));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x10}), new HIDCode(0x0C, 0xB6));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x24}), new HIDCode(0x0C, 0xB7));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x22}), new HIDCode(0x0C, 0xCD));
            // Usage (0x0C, 0x00) is claimed in reverse by {0xE0, 0x20}. The {0x00} lines below add
            // nothing in either direction, and {0xE0, 0x30} two lines down enters only the forward
            // table, also translating to (0x0C, 0x00).
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x20}), new HIDCode(0x0C, 0x00));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x00}), new HIDCode(0x0C, 0x00));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x00}), new HIDCode(0x0C, 0x00));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x30}), new HIDCode(0x0C, 0x00));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x2e}), new HIDCode(0x0C, 0xea));
            // Usage numbers above 0xFF such as 0x152 fit because HIDCode stores the usage as a
            // uint; their reverse entries point to {0x00}.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x00}), new HIDCode(0x0C, 0x152));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x00}), new HIDCode(0x0C, 0x153));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x00}), new HIDCode(0x0C, 0x154));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0x00}), new HIDCode(0x0C, 0x155));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x6d}), new HIDCode(0x0C, 0x183));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x6c}), new HIDCode(0x0C, 0x18A));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x21}), new HIDCode(0x0C, 0x192));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x6b}), new HIDCode(0x0C, 0x194));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x65}), new HIDCode(0x0C, 0x221));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x32}), new HIDCode(0x0C, 0x223));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x6A}), new HIDCode(0x0C, 0x224));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x69}), new HIDCode(0x0C, 0x225));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x68}), new HIDCode(0x0C, 0x226));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x67}), new HIDCode(0x0C, 0x227));
            Add(tmpTo, tmpFrom, new ScanCode(new byte[]{0xe0, 0x66}), new HIDCode(0x0C, 0x22A));

            //ScanCodes using the keys LSHIFT and Prt SC
            // and equal to other keys
            Add(tmpTo, tmpFrom, new ScanCode(new byte[] { 0x2a, 0x37 }), new HIDCode(0x07, 0x46));
            // Enters only the forward table: {0x45, 0x1D} translates to usage 0x48, but the
            // reverse mapping for 0x48 remains {0xE0, 0x46}. The line above works the same way,
            // giving {0x2A, 0x37} the same forward usage as {0xE0, 0x37}.
            Add(tmpTo, tmpFrom, new ScanCode(new byte[] { 0x45, 0x1d }), new HIDCode(0x07, 0x48));
            // Assigned last because out parameters must be definitely assigned before the method
            // returns and the tables are complete only now.
            to = tmpTo;
            from = tmpFrom;
        }

        /// <summary>
        /// Registers the two directions independently. For example, the lines mapping {0x2B} to
        /// 0x31 and then {0x2B} to 0x32 give one forward entry (0x2B to 0x31) and two reverse
        /// entries (0x31 and 0x32, both back to 0x2B).
        /// </summary>
        private void Add(Dictionary<ScanCode, HIDCode> to, Dictionary<HIDCode, ScanCode> from, ScanCode scanCode, HIDCode hidCode)
        {
            // A key that is already present is skipped silently instead of throwing, as
            // Dictionary.Add would do for a duplicate.
            if (!to.ContainsKey(scanCode))
            {
                to.Add(scanCode, hidCode);
                
            }
            if (!from.ContainsKey(hidCode))
            {
                from.Add(hidCode, scanCode);
                
            }
        }

        /// <summary>
        /// Only page 0x07 usages can be looked up, because the page is fixed here. For nr 0x04 the
        /// reverse entry is {0x1E}, so the result is 0x1E; for nr 0x48 it is {0xE0, 0x46}, so only
        /// the first byte, 0xE0, is returned.
        /// </summary>
        internal uint GetScanCode(uint nr)
        {
            var hid = new HIDCode(0x07, nr);
            if (reverseTranslationTable.ContainsKey(hid))
            {
                // Guards against a zero-length code, where reading index 0 would throw.
                if(reverseTranslationTable[hid].Codes.Length>0)
                    return reverseTranslationTable[hid].Codes[0];
            }
            // Zero covers both an unknown usage and a usage whose reverse entry holds a zero first
            // byte, such as the F13 to F24 entries.
            return 0;
        }
        /// <summary>
        /// Backing field for Instance; it stays null until the property is first read.
        /// </summary>
        private static ScanCodeToHIDTranslator instance;

        /// <summary>
        /// The constructor replaces this empty dictionary with the filled forward table, so the
        /// initializer's value is never used for lookups.
        /// </summary>
        private readonly Dictionary<ScanCode, HIDCode> translationTable =
            new Dictionary<ScanCode, HIDCode>();

        /// <summary>
        /// Like the forward table, this empty initial value is replaced in the constructor by the
        /// filled reverse table.
        /// </summary>
        private readonly Dictionary<HIDCode, ScanCode> reverseTranslationTable =
            new Dictionary<HIDCode, ScanCode>();

        /// <summary>
        /// Serves as the forward table's key. The dictionary's default comparer uses this type's
        /// IEquatable Equals and GetHashCode, so lookups compare byte contents, not array
        /// references.
        /// </summary>
        public class ScanCode : IComparable<ScanCode>, IEquatable<ScanCode>
        {
            /// <summary>
            /// Holds the caller's array itself, not a copy, so that array must not be changed after
            /// the code is used as a dictionary key.
            /// </summary>
            private readonly byte[] codes;

            public ScanCode(byte[] codes)
            {
                this.codes = codes;
            }

            public byte[] Codes => codes;

            public int CompareTo(ScanCode other)
            {
                // When lengths differ the result is reversed, so the shorter code sorts after the
                // longer one: comparing {0x1E} with {0xE0, 0x5E} gives 2.CompareTo(1), which is 1.
                // Equal lengths fall through to a byte-by-byte comparison, and a null other
                // throws.
                if (other.codes.Length != codes.Length) return other.codes.Length.CompareTo(codes.Length);

                for (int i = 0; i < codes.Length; i++)
                {
                    // The first differing byte decides: {0xE0, 0x46} against {0xE0, 0x47} returns
                    // a negative value at index 1.
                    var b = codes[i].CompareTo(other.codes[i]);
                    if (b != 0) return b;
                }

                return 0;
            }

            public bool Equals(ScanCode other)
            {
                // Equal exactly when both lengths match and every byte matches.
                return CompareTo(other) == 0;
            }

            public override int GetHashCode()
            {
                // Codes with the same length share a hash, so every single-byte key hashes to 1
                // and the dictionary tells them apart only through Equals; this stays consistent
                // with Equals because equal codes always have equal lengths.
                return codes.Length;
            }
        }

        /// <summary>
        /// Key of the reverse table and value of the forward one; two instances are equal when both
        /// page and usage match.
        /// </summary>
        public class HIDCode : IComparable<HIDCode>, IEquatable<HIDCode>
        {
            private readonly uint page;
            private readonly uint hid;

            public HIDCode(uint page, uint hid)
            {
                this.page = page;
                this.hid = hid;
            }

            public uint Page => page;

            public uint Hid => hid;

            /// <summary>
            /// Compares other against this, so both page and usage sort in descending order; a null
            /// other throws.
            /// </summary>
            public int CompareTo(HIDCode other)
            {
                var b = other.Page.CompareTo(Page);
                if (b != 0) return b;

                return other.hid.CompareTo(hid);
            }

            public bool Equals(HIDCode other)
            {
                return CompareTo(other) == 0;
            }

            public override int GetHashCode()
            {
                // XOR of the two numbers: (0x07, 0x04) hashes to 0x03. Different pairs can
                // collide, such as (0x01, 0x02) and (0x02, 0x01), which Equals then tells apart.
                return (int)(page ^ hid);
            }
        }
    }
}
