using System;
using System.Data.SQLite;
using System.Windows;

using IxreRia.BLManager;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Hotspot to input action mapping.
    /// </summary>
    public class DeviceMapping : Mapping
    {

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceMapping"/> class.
        /// </summary>
        public DeviceMapping()
        {
            this.TBLNAME = "Device";
        }

        #endregion

        #region Device Property

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>The device.</value>
        public Device Device
        {
            get
            {
                return (Device)this.Parent;
            }
            set
            {
                this.Parent = value;
            }
        }

        public override Action Action
        {
            get
            {
                // Creates a DeviceAction on first read, so this getter never returns null.
                if (base.Action == null)
                    base.Action = new DeviceAction();
                return base.Action;
            }
        }

        /// <summary>
        /// This override reads and fills the base Action, not DefaultAction, so for a device
        /// mapping DefaultAction returns the same object as Action.
        /// </summary>
        public override IxreRia.BLManager.Entities.Action DefaultAction
        {
            get
            {
                if (base.Action == null)
                    base.Action = new DeviceAction();
                return base.Action;
            }
        }

        #endregion
    }
}
