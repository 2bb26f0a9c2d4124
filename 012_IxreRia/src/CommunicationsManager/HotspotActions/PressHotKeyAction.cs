/*
 * Hotkey action that carries one signed HID code for the key to press, set once by the
 * constructor.
 */
namespace IxreRia.CommunicationsManager.HotspotActions
{
    public class PressHotKeyAction : HotKeyActionAbstract
    {
        private readonly int _hid;

        public PressHotKeyAction(int hid)
            : base()
        {
            this._hid = hid;
        }

        public int Hid
        {
            get
            {
                return this._hid;
            }
        }
    }
}
