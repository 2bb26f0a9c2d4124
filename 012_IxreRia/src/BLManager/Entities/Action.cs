using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;

using IxreRia.Actions;
using IxreRia.Utils;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Base class for mapped actions: a named action list collection with its display style.
    /// Rows live in DeviceActions or ProfileActions; TBLNAME, set by the subclass constructors,
    /// picks the table ("Device" or "Profile") and its parent column ({0}ID).
    /// </summary>
    public class Action : IEditableActionCollection
    {
        #region Constructor

        /// <summary>
        /// A new action gets a fresh ID, an empty action list collection and the default style.
        /// </summary>
        public Action()
        {
            ID = Guid.NewGuid();
            Name = string.Empty;
            State = ActionStateEnum.User;
            ActionLists = new ActionListCollection();
            BackgroundColor = Color.White;
            ForeColor = Color.Black;
            FontSize = 12;
            FontStyle = FontStyle.Regular;
            FontWeight = FontWeightEnum.Normal;
        }

        #endregion

        #region Properties

        public Guid ID { get; set; }

        /// <summary>
        /// The same value as ID.
        /// </summary>
        public Guid ActionID
        {
            get { return ID; }
        }

        public string Name { get; set; }
        public ActionStateEnum State { get; set; }
        public ActionListCollection ActionLists { get; set; }
        public string ToolTip { get; set; }
        public Color BackgroundColor { get; set; }
        public Color ForeColor { get; set; }

        private FontFamily _fontFamily;
        /// <summary>
        /// Created on first read (the generic sans serif family) when none was set.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                if (_fontFamily == null)
                    _fontFamily = FontFamily.GenericSansSerif;
                return _fontFamily;
            }
            set { _fontFamily = value; }
        }

        public double FontSize { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeightEnum FontWeight { get; set; }

        /// <summary>
        /// If true, this action has been edited and should be resaved.
        /// </summary>
        public bool IsDirty { get; set; }
        /// <summary>
        /// True for an action made in the editor and not yet saved.
        /// </summary>
        public bool IsFresh { get; set; }
        /// <summary>
        /// True if the action has been deleted; Save then removes its row.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// The owning device or profile.
        /// </summary>
        public object Parent { get; set; }

        /// <summary>
        /// The id of the owning device or profile, as read from or last saved to the database.
        /// </summary>
        public Guid ParentID { get; set; }

        /// <summary>
        /// Prefix of the table name, "Device" or "Profile".
        /// </summary>
        protected string TBLNAME = string.Empty;

        #endregion

        #region Clone Methods

        /// <summary>
        /// Copy of the action with the same ID; the action lists are copied deeply so the copy
        /// can be changed alone.
        /// </summary>
        public virtual Action Clone()
        {
            Action clone = (Action)this.MemberwiseClone();
            if (ActionLists != null)
                clone.ActionLists = ActionLists.DeepClone();
            return clone;
        }

        /// <summary>
        /// A new user action with a fresh ID and the given parent, copied from this one; it is
        /// dirty, so the next save stores it.
        /// </summary>
        public Action CreateCopy(Guid parentId)
        {
            Action copy = Clone();
            copy.ID = Guid.NewGuid();
            copy.ParentID = parentId;
            copy.State = ActionStateEnum.User;
            copy.IsDirty = true;
            return copy;
        }

        #endregion

        #region Save Method

        /// <summary>
        /// Inserts or updates the row of this action under the given parent, or deletes it when
        /// the action is deleted. With alreadyInTransaction the caller owns commit and rollback.
        /// Errors are logged and returned as false.
        /// </summary>
        public bool Save(bool alreadyInTransaction, Guid parentId)
        {
            if (!alreadyInTransaction)
                BLManager.DBM.BeginTransaction();
            try
            {
                SQLiteParameter[] parameter = new SQLiteParameter[]
                {
                    new SQLiteParameter("@id", this.ID)
                };
                string sql;
                if (this.IsDeleted)
                {
                    sql = string.Format("delete from {0}Actions where id = @id", this.TBLNAME);
                    BLManager.DBM.ExecuteNonQuery(sql, parameter);
                }
                else
                {
                    sql = string.Format(@"
                    select
                        id
                    from
                        {0}Actions
                    where
                        id = @id", this.TBLNAME);
                    object result = BLManager.DBM.ExecuteScalar(sql, parameter);

                    parameter = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@id", this.ID),
                        new SQLiteParameter("@parentId", parentId),
                        new SQLiteParameter("@name", this.Name),
                        new SQLiteParameter("@state", (int)this.State),
                        new SQLiteParameter("@actions", ActionListCollection.Serialize(this.ActionLists)),
                        new SQLiteParameter("@toolTip", this.ToolTip),
                        new SQLiteParameter("@backColor", SSUtil.ColorToInt(this.BackgroundColor)),
                        new SQLiteParameter("@foreColor", SSUtil.ColorToInt(this.ForeColor)),
                        new SQLiteParameter("@fontFamily", this.FontFamily.Name),
                        new SQLiteParameter("@fontSize", this.FontSize),
                        new SQLiteParameter("@fontWeight", this.FontWeight.ToString()),
                        new SQLiteParameter("@fontStyle", this.FontStyle.ToString())
                    };

                    if (result == null)
                    {
                        sql = @"
                        insert into {0}Actions
                            (id, {0}ID, Name, State, Actions, ToolTip, BackColor, ForeColor,
                            FontFamily, FontSize, FontWeight, FontStyle)
                        values
                            (@id, @parentId, @name, @state, @actions, @toolTip, @backColor, @foreColor,
                            @fontFamily, @fontSize, @fontWeight, @fontStyle)";
                    }
                    else
                    {
                        sql = @"
                        update
                            {0}Actions
                        set
                            {0}ID = @parentId,
                            Name = @name,
                            State = @state,
                            Actions = @actions,
                            ToolTip = @toolTip,
                            BackColor = @backColor,
                            ForeColor = @foreColor,
                            FontFamily = @fontFamily,
                            FontSize = @fontSize,
                            FontWeight = @fontWeight,
                            FontStyle = @fontStyle
                        where
                            id = @id";
                    }
                    sql = string.Format(sql, this.TBLNAME);
                    BLManager.DBM.ExecuteNonQuery(sql, parameter);
                }

                if (!alreadyInTransaction)
                    BLManager.DBM.CommitTransaction();
                this.ParentID = parentId;
                this.IsDirty = false;
                this.IsFresh = false;
                return true;
            }
            catch (Exception e)
            {
                Utilities.LogWriter.LogSystem(e.ToString());
                if (!alreadyInTransaction)
                    BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        #endregion

        #region Load Methods

        /// <summary>
        /// Fills the action from the current row of a DeviceActions or ProfileActions query that
        /// aliases the parent column as ParentID. NULL style columns keep the defaults.
        /// </summary>
        public static void readActionReader(DbDataReader rdr, Action action)
        {
            action.ID = (Guid)rdr["id"];
            action.ParentID = (Guid)rdr["ParentID"];
            action.Name = (string)rdr["Name"];
            action.State = (ActionStateEnum)Enum.Parse(typeof(ActionStateEnum), ((int)rdr["State"]).ToString());
            action.ActionLists = ActionListCollection.Deserialize((byte[])rdr["Actions"]);
            action.ToolTip = rdr["ToolTip"] as string;

            object field = rdr["BackColor"];
            if (field != DBNull.Value)
                action.BackgroundColor = SSUtil.IntToColor((int)field);

            field = rdr["ForeColor"];
            if (field != DBNull.Value)
                action.ForeColor = SSUtil.IntToColor((int)field);

            field = rdr["FontFamily"];
            if (field != DBNull.Value)
                action.FontFamily = new FontFamily((string)field);

            field = rdr["FontSize"];
            if (field != DBNull.Value)
                action.FontSize = (double)field;

            field = rdr["FontWeight"];
            if (field != DBNull.Value)
                action.FontWeight = (FontWeightEnum)Enum.Parse(typeof(FontWeightEnum), (string)field);

            field = rdr["FontStyle"];
            if (field != DBNull.Value)
                action.FontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), (string)field);

            action.IsDirty = false;
            action.IsDeleted = false;
        }

        /// <summary>
        /// Loads the stored action with the given id from {tblPrefix}Actions into action.
        /// Returns false when no row has that id.
        /// </summary>
        public static bool reloadAction(Guid actionId, Action action, string tblPrefix)
        {
            SQLiteParameter[] parms = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", actionId)
            };
            string sql = string.Format(@"
                select
                    *, {0}ID ParentID
                from
                    {0}Actions
                where
                    id = @id", tblPrefix);
            DbDataReader rdr = BLManager.DBM.ExecuteReader(sql, parms) as DbDataReader;
            bool found = rdr.Read();
            if (found)
                readActionReader(rdr, action);
            rdr.Close();
            return found;
        }

        #endregion
    }
}
