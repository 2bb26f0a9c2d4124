/*
 * Delegates for running an external command string or a ClipboardAction.
 */
using IxreRia.Actions;

namespace IxreRia.BLManager
{
    public delegate void OnExternalActionExecuteHandler(string command);
    public delegate void OnClipboardActionExecuteHandler(ClipboardAction clipboardAction); 
}
