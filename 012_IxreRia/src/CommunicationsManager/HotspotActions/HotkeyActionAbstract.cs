/*
 * Empty base type shared by the layer switch, press and record hotkey actions.
 */
namespace IxreRia.CommunicationsManager.HotspotActions
{
    public abstract class HotKeyActionAbstract
    {
        protected HotKeyActionAbstract() { }
    }
}
