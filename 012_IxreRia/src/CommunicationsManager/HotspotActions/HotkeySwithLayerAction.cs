/*
 * Hotkey action whose only data is the target layer number, stored unsigned and fixed at
 * construction.
 */
namespace IxreRia.CommunicationsManager.HotspotActions
{
    public class HotKeySwithLayerAction : HotKeyActionAbstract
    {
        private readonly uint _layer;

        public HotKeySwithLayerAction(uint layer)
        {
            this._layer = layer;
        }

        public uint Layer
        {

            get
            {
                return this._layer;
            }
        }
    }
}
