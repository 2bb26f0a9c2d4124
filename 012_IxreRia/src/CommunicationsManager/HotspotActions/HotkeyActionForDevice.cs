/*
 * Binds a hotkey action to the device it applies to and an external action number, all fixed at
 * construction. The action is held as the abstract base, so a consumer must test its runtime type,
 * such as a layer switch or key press, to learn what to do.
 */
using IxreRia.MivoVex;

namespace IxreRia.CommunicationsManager.HotspotActions
{
    public class HotkeyActionForDevice
    {
        private readonly HotKeyActionAbstract _action;
        private readonly DeviceCoverID _id;
        private readonly uint _externalActionId;

        public HotkeyActionForDevice(HotKeyActionAbstract action, DeviceCoverID id, uint externalActionId)
        {
            this._action = action;
            this._id = id;
            this._externalActionId = externalActionId;
        }

        public HotKeyActionAbstract Action
        {
            get
            {
                return this._action;
            }
        }

        public DeviceCoverID Id
        {
            get
            {
                return this._id;
            }
        }

        public uint ExternalActionId
        {
            get
            {
                return this._externalActionId;
            }
        }
    }
}
