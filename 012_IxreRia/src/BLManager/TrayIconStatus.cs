/*
 * Tray icon states 0 to 6; EngineIdle aliases Ok and UsingWPF aliases ApplicationBusy.
 */
namespace IxreRia.BLManager
{
    public enum TrayIconStatus
    {
        NoChange,
        Ok,
        UnknownDevices,
        NoDevices,
        ApplicationBusy,
        DriverDoesNotWork,
        OldEngineIsRunning,
        EngineIdle = Ok,
        UsingWPF = ApplicationBusy
    }
}
