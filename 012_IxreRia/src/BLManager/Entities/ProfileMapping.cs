using System;
using System.Data.SQLite;
using System.Windows;

using IxreRia.BLManager;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Hotspot to input action mapping.
    /// </summary>
    public class ProfileMapping : Mapping
    {

        #region Constructor
		
		/// <summary>
        /// Initializes a new instance of the <see cref="ProfileMapping"/> class.
        /// </summary>
        public ProfileMapping()
        {
            this.TBLNAME = "Profile";
        }

        #endregion

        #region Profile Property

        /// <summary>
        /// Gets or sets the profile.
        /// </summary>
        /// <value>The profile.</value>
        public Profile Profile
        {
            get
            {
                return (Profile)this.Parent;
            }
            set
            {
                this.Parent = value;
            }
        }

        /// <summary>
        /// Creates a ProfileAction on first read, so Action is never null on a profile mapping.
        /// </summary>
        public override Action Action
        {
            get
            {
                if (base.Action == null)
                    base.Action = new ProfileAction();
                return base.Action;
            }
        }

        #endregion

        /// <summary>
        /// Looks up the device-level mapping with the same hotspot and alternator and loads its
        /// action into this profile mapping's action.
        /// </summary>
        public bool ResetToDefault()
        {
            string sql = @"
                SELECT
                    Action 
                FROM 
                    DeviceMappings
                where
                    HotspotID = @hid and 
                    Alternator = @alt and 
                    DeviceID = @did";

            System.Data.SQLite.SQLiteParameter[] parameter = new System.Data.SQLite.SQLiteParameter[]
            {
                new System.Data.SQLite.SQLiteParameter("@hid", this.HotspotID),
                new System.Data.SQLite.SQLiteParameter("@alt", this.Alternator),
                new System.Data.SQLite.SQLiteParameter("@did", this.Profile.Device.ID)
            };
            
            object result = BLManager.DBM.ExecuteScalar(sql, parameter);
            // The cast expects a matching device mapping row; when the scalar query finds none,
            // this method returns false.
            if (result == null || result == DBNull.Value)
                return false;
            return IxreRia.BLManager.Entities.Action.reloadAction((Guid)result, this.Action, "Device");
        }
    }
}
