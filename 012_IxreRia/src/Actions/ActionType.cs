/*
 * Lists the action kinds with fixed numeric values; Undefined is zero, so a default-initialized
 * field reads as Undefined.
 */
namespace IxreRia.Actions
{
    public enum ActionType
    {
        Undefined = 0,
        ActionKeyboard = 1,
        ActionDelay = 2,
        ActionExternal = 3,
        ActionRepeat = 4,
        ActionSpecial = 5,
        ActionMouseMove = 6,
        ActionLayerChange = 7,
        ActionLed = 8,
        ActionClipboard = 9
    }
}
