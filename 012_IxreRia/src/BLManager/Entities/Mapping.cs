using IxreRia.BLManager;
using System;
using System.Data.SQLite;
using System.Windows;

using System.Collections.Generic;


namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Base class for mappings.
    /// </summary>
    public class Mapping
    {

        #region Constructor 

        /// <summary>
        /// Initializes a new instance of the <see cref="Mapping"/> class.
        /// </summary>
        public Mapping()
        {

        }

        #endregion

        #region Properties

        private Guid _id;
        /// <summary>
        /// Gets or sets a unique identifier of the mapping.
        /// </summary>
        /// <value>The unique identifier.</value>
        public Guid ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// The array containing the hotspot id for this mapping 
        /// </summary>
        public int[] HID { get; set; }

        private Guid _hotspotId;
        /// <summary>
        /// Gets or sets a unique identifier of the hotspot.
        /// </summary>
        /// <value>The hotspot unique identifier.</value>
        public Guid HotspotID
        {
            get
            {
                return _hotspotId;
            }
            set
            {
                _hotspotId = value;
            }
        }

        /// <summary>
        /// Gets or sets the page index.
        /// </summary>
        /// <value>Page index.</value>
        public int Page { get; set; }
        private int _alternator;
        /// <summary>
        /// Gets or sets the alternator
        /// </summary>
        public int Alternator
        {
            get
            {
                return _alternator;
            }
            set
            {
                _alternator = value;
            }
        }

        /// <summary>
        /// Gets or sets the hotspot point set.
        /// </summary>
        /// <value>The point set.</value>
        public List<Point> Points { get; set; }

        /// <summary>
        /// Gets or sets the type of the hotspot.
        /// </summary>
        /// <value>The type of the hotspot.</value>
        public HotspotTypeEnum Type { get; set; }

        /// <summary>
        /// Gets or sets the label rectangle.
        /// </summary>
        /// <value>The label rectangle.</value>
        public Rect LabelRectangle { get; set; }

        /// <summary>
        /// Gets or sets the input action that this hotspot is bound to.
        /// </summary>
        /// <value>The input action.</value>
        public virtual Action Action { get; set; }

        /// <summary>
        /// Gets or sets the default input action that this hotspot is bound to.
        /// </summary>
        public virtual Action DefaultAction { get; set; }

        /// <summary>
        /// If true, this mapping has been edited and should be resaved.
        /// </summary>
        public bool IsDirty;
        public bool IsFresh;
        /// <summary>
        /// True if the item has been deleted
        /// </summary>
        public bool IsDeleted;
        /// <summary>
        /// True if the item is a HotKey
        /// </summary>
        public bool IsHotKey;

        /// <summary>
        /// Holds the prefix of the database table name, set to "Device" or "Profile" by the
        /// subclass constructors; Save and Clone depend on it.
        /// </summary>
        protected string TBLNAME = string.Empty;
        /// <summary>
        /// Sets if the mapping is an original mapping or not. Original mappings
        /// are not imported. Best used for mappings that have no action.
        /// </summary>
        public bool IsOriginal = true;
        #endregion

        #region Clone Method

        /// <summary>
        /// Creates a clone of the mapping as a device or profile mapping (whichever one matches the Table Name)
        /// </summary>
        /// <returns>A clone of the <see cref="Mapping"/></returns>
        public Mapping Clone()
        {
            Mapping clone = null;
            
            // Any value other than "Device", including the empty default of a bare Mapping,
            // produces a ProfileMapping.
            if (TBLNAME == "Device")
                clone = new DeviceMapping();
            else
                clone = new ProfileMapping();

            // In the subclasses the Action getter creates an action when none is set, so this line
            // has an action to clone there.
            clone.Action = this.Action.Clone();
            if(DefaultAction != null)
                clone.DefaultAction = this.DefaultAction.Clone();
            clone.Alternator = Alternator;
            // HID, Points, LabelRectangle and Parent are shared with the source rather than
            // copied, so changing the array or list through one mapping shows in the other.
            clone.HID = HID;
            clone.HotspotID = HotspotID;
            // The clone keeps the same ID, so saving it would reach the source's database row
            // rather than add a new one.
            clone.ID = ID;
            clone.IsDirty = IsDirty;
            clone.IsFresh = IsFresh;
            clone.IsOriginal = IsOriginal;
            clone.LabelRectangle = LabelRectangle;
            clone.Page = Page;
            clone.Parent = Parent;
            clone.Points = this.Points;
            clone.Type = Type;
            // TBLNAME is copied last because the subclass constructor already set it; for a bare
            // Mapping this carries over its own value.
            clone.TBLNAME = TBLNAME;
            return clone;
        }

        #endregion

        #region Save Method

        /// <summary>
        /// Saves the mapping to the database.
        /// </summary>
        /// <remarks>
        /// This method does not save the associated action.
        /// </remarks>
        /// <param name="transaction">A value indicating whether the statement should be executed in transaction or not.</param>
        /// <returns>True if valid, otherwise false.</returns>
        public bool Save(bool transaction)
        {
            // A mapping that is not dirty counts as saved without touching the database.
            if (!this.IsDirty)
                return true;

            if (transaction)
                BLManager.DBM.BeginTransaction();
            try
            {
                Guid parentId = Guid.Empty;

                // An exact type check: a further subclass of DeviceMapping or ProfileMapping would
                // leave parentId as Guid.Empty.
                if (this.GetType() == typeof(DeviceMapping))
                {
                    parentId = ((Device) this._parent).ID;
                }
                else if (this.GetType() == typeof(ProfileMapping))
                {
                    parentId = ((Profile) this._parent).ID;
                }

                // Save the action
                if (this.Action.IsDirty)
                    this.Action.Save(true, parentId);

                // Check to see if the mapping already exists.
                System.Data.SQLite.SQLiteParameter[] parameter = new System.Data.SQLite.SQLiteParameter[]
                {
                    new System.Data.SQLite.SQLiteParameter("@id", this._id)
                };
                string sql = @"
                select
                    id
                from
                    {0}Mappings
                where
                    id = @id";
                // The table name is joined into the SQL text, for example "Profile" gives
                // ProfileMappings and a ProfileID column; only the ID values go in as parameters.
                sql = string.Format(sql, this.TBLNAME);
                // A null result means no row has this ID yet, so an insert follows; otherwise an
                // update.
                object result = BLManager.DBM.ExecuteScalar(sql, parameter);

                parameter = new System.Data.SQLite.SQLiteParameter[]
                {
                    new System.Data.SQLite.SQLiteParameter("@id", this._id),
                    new System.Data.SQLite.SQLiteParameter("@parentId", parentId),
                    new System.Data.SQLite.SQLiteParameter("@hotspotId", this._hotspotId),
                    new System.Data.SQLite.SQLiteParameter("@alternator", this._alternator),
                    new System.Data.SQLite.SQLiteParameter("@action", this.Action.ID),
                    new System.Data.SQLite.SQLiteParameter("@defaultAction", this.DefaultAction == null ? (Guid?)null : this.DefaultAction.ID)
                };

                // Execute the statement
                if (result == null)
                {
                    sql = @"
                    insert into {0}Mappings
                        (id, {0}ID, HotspotID, Alternator, Action, DefaultAction)
                    values
                        (@id, @parentId, @hotspotId, @alternator, @action, @defaultAction)";
                }
                else
                {
                    // An existing row gets only its Action column updated; parent, hotspot,
                    // alternator and default action stay as first inserted.
                    sql = @"
                    update
                        {0}Mappings
                    set
                        Action = @action
                    where
                        id = @id";
                }
                sql = string.Format(sql, this.TBLNAME);
                BLManager.DBM.ExecuteNonQuery(sql, parameter);



                if (transaction)
                    BLManager.DBM.CommitTransaction();
                // The dirty flag is cleared only after the write succeeds, so a failed save is
                // attempted again next time.
                this.IsDirty = false;
                return true;
            }
            catch (Exception e)
            {
                // Errors are logged and returned as false, not thrown; with transaction set, the
                // rollback undoes this mapping's writes.
                Utilities.LogWriter.LogSystem(e.ToString());
                if (transaction)
                    BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        #endregion
        
        #region Parent Property

        object _parent = null;

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public object Parent
        {
            get
            {
                return this._parent;
            }
            set
            {
                this._parent = value;
            }
        }

        #endregion
    
    }
}
