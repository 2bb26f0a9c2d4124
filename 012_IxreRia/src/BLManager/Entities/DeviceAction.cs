namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Action stored in DeviceActions: a device's default action.
    /// </summary>
    public class DeviceAction : Action
    {
        public DeviceAction()
        {
            this.TBLNAME = "Device";
        }
    }
}
