/*
 * Declares eight void delegate types for application events; only three take arguments: a
 * SkinRequestEnum, a title and message, or a tray message with a TrayIconStatus.
 */
namespace IxreRia.BLManager
{
    public delegate void OnExternalExitRequestHandler();

    public delegate void SkinRequestHandler(SkinRequestEnum skin);

    public delegate void OnShowNotificationWindowHandler(string title, string message);

    public delegate void OnSenseiMetaFileSaveHandler();

    public delegate void OnTrayNotificationChangedHandler(string message, TrayIconStatus status);

    public delegate void OnShutdownNeededHandler();

    public delegate void OnRebootNeededHandler();

    public delegate void OnWoWWirelessBatteryStateChangedHandler();
}
