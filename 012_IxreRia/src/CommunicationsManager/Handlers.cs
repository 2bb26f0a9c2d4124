/*
 * Delegates for an external command, a recorded key (ID, usage page, usage ID, press flag, name)
 * and a clipboard action.
 */
using IxreRia.Actions;

namespace IxreRia.CommunicationsManager
{
    public delegate void OnExternalExecuteRequestHandler(string command);

    public delegate void RecordKeyWithNameEventHandler(uint ID, uint UsagePage, uint UsageID, bool IsPress, string keyName);

    public delegate void OnClipboardActionRequestedHandler(ClipboardAction clipboardAction);
}
