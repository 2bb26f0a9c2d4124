/*
 * Hotkey action with no data; its runtime type alone marks a record request.
 */
namespace IxreRia.CommunicationsManager.HotspotActions
{
    public class RecordKeyAction : HotKeyActionAbstract
    {
        public RecordKeyAction()
        {
        }
    }
}
