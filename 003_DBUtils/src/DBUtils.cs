/*
 * Copies device, profile and master profile records between SQLite databases through a compressed
 * XML exchange format. The Retrieve methods select the base items a caller lacks or holds at an
 * older version, and write each one with its child table rows as XML. The Store methods unpack
 * that XML in one transaction: they delete each item and its child rows by id, then rebuild them
 * with generated inserts. UpdateUserDatabase runs Retrieve on a base database and Store on a user
 * database for all three kinds, then deletes user items that the base no longer has. Each instance
 * works through its single DBManager, so it must be bound to a path before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.IO;
using System.Xml;
using System.Data.Common;
using Utilities;

namespace IxreRia.DBUtils
{
    /// <summary>
    /// Instance methods read from or write to the one database held in DBM. The static methods
    /// either open their own DBManager or coordinate two instances, one for the base database and
    /// one for the user database.
    /// </summary>
    public class DBUtils
    {
        /// <summary>
        /// Shared by every instance method and by the static clean-up helpers, which reach into
        /// another instance's DBM to run their deletes and transactions.
        /// </summary>
        private DBManager DBM;

        /// <summary>
        /// Leaves DBM null, so the first call on this instance must be one of the overloads that
        /// take a dbPath; the overloads without a path would dereference null.
        /// </summary>
        public DBUtils()
        {
        }

        /// <summary>
        /// Binds the instance to one database at construction, so the overloads that take no path
        /// can be called directly.
        /// </summary>
        public DBUtils(string dbPath)
        {
            DBM = new DBManager(dbPath);
        }
        
        /// <summary>
        /// returns a compressed xmldocument of devices
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="ids">device ids mapped to the versions already held</param>
        /// <returns></returns>
        public byte[] RetrieveDevices(string dbPath, Dictionary<Guid, int> ids)
        {
            // dbPath is used only while DBM is still null; an instance that is already bound keeps
            // its database even if a different path is passed. Each dbPath overload below follows
            // the same rule.
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            return RetrieveDevices(ids);
        }

        /// <summary>
        /// Builds one parameterised filter from the caller's id-to-version map, reads the matching
        /// Devices rows and their child rows, and returns the XML compressed. There is no try/catch
        /// here, so a database error reaches the caller instead of producing a partial document.
        /// </summary>
        public byte[] RetrieveDevices(Dictionary<Guid, int> ids)
        {
            string sqlIn = string.Empty;
            string sqlNotIn = string.Empty;
            int cnt = 1;
            List<SQLiteParameter> prms = new List<SQLiteParameter>();
            // For a map {A:3, B:5} the loop produces " (id = @p1 and Version > @pv1) or  (id = @p2
            // and Version > @pv2) or " and "(id <> @p1) and (id <> @p2) and ", with @p1=A, @pv1=3,
            // @p2=B, @pv2=5.
            foreach (KeyValuePair<Guid, int> entry in ids)
            {
                sqlIn += " (id = @p" + cnt.ToString() + " and Version > @pv" + cnt.ToString() + ") or ";
                sqlNotIn += "(id <> @p" + cnt.ToString() + ") and ";

                prms.Add(new SQLiteParameter("@p" + cnt.ToString(),entry.Key));
                prms.Add(new SQLiteParameter("@pv" + cnt.ToString(),entry.Value));
                cnt++;
            }
            // Cuts the trailing " or " (4 characters) and " and " (5 characters) left by the loop.
            // An empty map (the user holds no item of this kind) selects every base item.
            sqlIn = ids.Count == 0 ? "0" : sqlIn.Substring(0, sqlIn.Length - 4);
            sqlNotIn = ids.Count == 0 ? "1" : sqlNotIn.Substring(0, sqlNotIn.Length - 5);
            using (MemoryStream stream = new MemoryStream())
            {
                // The stream receives UTF-16 text. Indenting only adds whitespace between
                // elements; string values sit inside CDATA, so that whitespace does not change
                // them.
                XmlTextWriter w = new XmlTextWriter(stream, Encoding.Unicode);
                w.Formatting = System.Xml.Formatting.Indented;
               
                w.WriteStartElement("root");

                // This selects rows the caller holds at a lower version, plus rows whose id is not
                // in the map at all. In the example, A at version 4 is sent, A at version 3 is
                // not, and an unknown id C is sent. A held row whose Version is NULL is not
                // resent, because the SQL comparison yields NULL rather than true.
                string sql = "select * from Devices where " + sqlIn + " or (" + sqlNotIn + ")";

                // While this reader is open, writeDeviceTable opens further readers on the same
                // DBManager for each device's child tables.
                using (DbDataReader rdr = DBM.ExecuteReader(sql, prms.ToArray()) as DbDataReader)
                {
                    while (rdr.Read())
                    {
                        Guid ID = (Guid)rdr["id"];

                        // Each device becomes a d element with its id attribute. It holds one r
                        // element for the Devices row, then five tbl elements. StoreDevices
                        // expects exactly this shape.
                        w.WriteStartElement("d");
                        w.WriteAttributeString("id", ID.ToString());
                            writeRecord(w, rdr);
                            writeDeviceTable(w,"DeviceAlternators",DBM, ID);
                            writeDeviceTable(w,"DeviceActions",DBM, ID);
                            writeDeviceTable(w,"DeviceHotspots",DBM, ID);
                            writeDeviceTable(w,"DeviceMappings",DBM, ID);
                            writeDeviceTable(w,"CustomDeviceData",DBM, ID);
                        w.WriteEndElement();
                    }

                    rdr.Close();
                }

                w.WriteEndElement();
                // The writer buffers its output, so it must flush before stream.ToArray, or the
                // tail of the document would be missing from the compressed bytes.
                w.Flush();

                // The blob goes unchanged to the matching Store method, which calls
                // Compressor.decompress before it parses the XML.
                byte[] ret = Compressor.compress(stream.ToArray(), 1);
               
                return ret;
            }
        }

        public bool StoreDevices(string dbPath, byte[] data)
        {
            // The same first-use binding rule applies here as in RetrieveDevices.
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            return StoreDevices(data);
        }
     
        /// <summary>
        /// accepts compressed XMLDocument of devices to import
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool StoreDevices(byte[] data)
        {
            // An empty array returns success without touching the database or starting a
            // transaction.
            if (data.Length == 0)
            {
                return true;
            }

            // Decompression and parsing happen before the try, so malformed input throws to the
            // caller rather than returning false.
            XmlDocument d = new XmlDocument();
            byte[] b = Compressor.decompress(data);
            MemoryStream m = new MemoryStream(b);
            d.Load(m);

            try
            {
                // All devices in the blob share one transaction, so a failure on any record rolls
                // back every device in the batch.
                DBM.BeginTransaction();

                XmlNodeList devs = d.SelectNodes("//root/d");

                foreach (XmlNode dev in devs)
                {
                    string id = dev.Attributes["id"].Value;
                    Guid gDID = new Guid(id);

                    List<SQLiteParameter> prms = new List<SQLiteParameter>();

                    prms.Add(new SQLiteParameter("@id",gDID));

                    // Deleting the item and all five child tables by id before inserting makes the
                    // import a replacement. Importing the same device twice leaves one copy, not
                    // duplicates.
                    DBM.ExecuteNonQuery("delete from Devices where id = @id",prms.ToArray());
                    DBM.ExecuteNonQuery("delete from DeviceAlternators where DeviceID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from DeviceActions where DeviceID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from DeviceHotspots where DeviceID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from DeviceMappings where DeviceID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from CustomDeviceData where DeviceID = @id", prms.ToArray());

                    List<SQLiteParameter> devPrms = new List<SQLiteParameter>();
                    // The r element directly under d is the Devices row that writeRecord wrote in
                    // RetrieveDevices. Its field names become the insert's column list.
                    string sqlDev = parseRecord(dev.SelectSingleNode("r"),"Devices", out devPrms);
                    DBM.ExecuteNonQuery(sqlDev, devPrms.ToArray());

                    // The table name comes from each tbl element's name attribute. parseRecord
                    // quotes it as an identifier before it goes into the insert.
                    XmlNodeList tbls = dev.SelectNodes("tbl");
                    foreach (XmlNode tbl in tbls)
                    {
                        string tblNm = tbl.Attributes["name"].Value;
                        
                        XmlNodeList recs = tbl.SelectNodes("r");

                        foreach (XmlNode rec in recs)
                        {
                            List<SQLiteParameter> prmList = new List<SQLiteParameter>();
                            string sql = parseRecord(rec, tblNm, out prmList);
                            DBM.ExecuteNonQuery(sql, prmList.ToArray());
                        }
                    }
                }

                // The commit is reached only if every delete and insert succeeded.
                DBM.CommitTransaction();
            }
            catch(Exception err)
            {
                // The error is logged and the whole batch is undone, so the database is left as it
                // was before the call.
                LogWriter.LogSystem(err.ToString());
                DBM.RollbackTransaction();

                return false;
            }

            return true;
        }

        /// <summary>
        /// returns a compressed xmldocument of profiles
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public byte[] RetrieveProfiles(string dbPath, Dictionary<Guid, int> ids)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            return RetrieveProfiles(ids);
        }

        /// <summary>
        /// Works like RetrieveDevices but over Profiles and three profile child tables, and only
        /// rows with State = 1 are considered.
        /// </summary>
        public byte[] RetrieveProfiles(Dictionary<Guid, int> ids)
        {
            string sqlIn = string.Empty;
            string sqlNotIn = string.Empty;
            int cnt = 1;
            List<SQLiteParameter> prms = new List<SQLiteParameter>();
            foreach (KeyValuePair<Guid, int> entry in ids)
            {
                sqlIn += " (id = @p" + cnt.ToString() + " and Version > @pv" + cnt.ToString() + ") or ";
                sqlNotIn += "(id <> @p" + cnt.ToString() + ") and ";

                prms.Add(new SQLiteParameter("@p" + cnt.ToString(), entry.Key));
                prms.Add(new SQLiteParameter("@pv" + cnt.ToString(), entry.Value));
                cnt++;
            }

            sqlIn = ids.Count == 0 ? "0" : sqlIn.Substring(0, sqlIn.Length - 4);
            sqlNotIn = ids.Count == 0 ? "1" : sqlNotIn.Substring(0, sqlNotIn.Length - 5);
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter w = new XmlTextWriter(stream, Encoding.Unicode);
                w.Formatting = System.Xml.Formatting.Indented;

                w.WriteStartElement("root");

                // The parentheses around the id filter matter. Without them, "State = 1 and X or
                // (Y)" would parse as "(State = 1 and X) or Y", and profiles in any state would
                // match Y.
                string sql = "select * from Profiles where State = 1 and (" + sqlIn + " or (" + sqlNotIn + "))";

                // A read error is logged rather than thrown. The closing steps below still run, so
                // the caller gets a compressed document holding whatever was written before the
                // failure.
                try 
                {
                    using (DbDataReader rdr = DBM.ExecuteReader(sql, prms.ToArray()) as DbDataReader)
                    {
                        while (rdr.Read())
                        {
                            Guid ID = (Guid)rdr["id"];

                            // Profiles reuse the d element name and the tbl/r/f layout, so
                            // StoreProfiles parses them exactly as StoreDevices does.
                            w.WriteStartElement("d");
                            w.WriteAttributeString("id", ID.ToString());
                            writeRecord(w, rdr);
                            writeProfileTable(w, "ProfileAlternators", DBM, ID);
                            writeProfileTable(w, "ProfileActions", DBM, ID);
                            writeProfileTable(w, "ProfileMappings", DBM, ID);
                            w.WriteEndElement();
                        }

                        rdr.Close();
                    }
                }
                catch(Exception err)
                {
                    LogWriter.LogSystem(err.ToString());
                }

                w.WriteEndElement();
                w.Flush();

                byte[] ret = Compressor.compress(stream.ToArray(), 1);

                return ret;
            }
        }

        public bool StoreProfiles(string dbPath, byte[] data)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            return StoreProfiles(data);
        }

        /// <summary>
        /// accepts compressed XMLDocument of profiles to import
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool StoreProfiles(byte[] data)
        {
            if (data.Length == 0)
            {
                return true;
            }

            XmlDocument d = new XmlDocument();
            byte[] b = Compressor.decompress(data);
            MemoryStream m = new MemoryStream(b);
            d.Load(m);

            try
            {
                // As with devices, one transaction covers every profile in the blob.
                DBM.BeginTransaction();

                XmlNodeList devs = d.SelectNodes("//root/d");

                foreach (XmlNode dev in devs)
                {
                    string id = dev.Attributes["id"].Value;
                    Guid gDID = new Guid(id);

                    List<SQLiteParameter> prms = new List<SQLiteParameter>();

                    prms.Add(new SQLiteParameter("@id", gDID));

                    // The deletes match on id regardless of State. An imported profile therefore
                    // replaces any existing row with that id, including one not in state 1.
                    DBM.ExecuteNonQuery("delete from Profiles where id = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from ProfileAlternators where ProfileID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from ProfileActions where ProfileID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from ProfileMappings where ProfileID = @id", prms.ToArray());

                    List<SQLiteParameter> devPrms = new List<SQLiteParameter>();
                    // The profile's own row is inserted before its child rows. Each insert simply
                    // follows from the XML order.
                    string sqlDev = parseRecord(dev.SelectSingleNode("r"), "Profiles", out devPrms);
                    DBM.ExecuteNonQuery(sqlDev, devPrms.ToArray());

                    XmlNodeList tbls = dev.SelectNodes("tbl");
                    foreach (XmlNode tbl in tbls)
                    {
                        string tblNm = tbl.Attributes["name"].Value;

                        XmlNodeList recs = tbl.SelectNodes("r");

                        foreach (XmlNode rec in recs)
                        {
                            List<SQLiteParameter> prmList = new List<SQLiteParameter>();
                            string sql = parseRecord(rec, tblNm, out prmList);
                            DBM.ExecuteNonQuery(sql, prmList.ToArray());
                        }
                    }
                }

                DBM.CommitTransaction();
            }
            catch (Exception err)
            {
                LogWriter.LogSystem(err.ToString());
                
                DBM.RollbackTransaction();

                return false;
            }

            return true;
        }

        /// <summary>
        /// returns a compressed xmldocument of master profiles
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public byte[] RetrieveMasterProfiles(string dbPath, Dictionary<Guid, int> ids)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            return RetrieveMasterProfiles(ids);
        }

        /// <summary>
        /// Same selection scheme as RetrieveProfiles, over MasterProfiles with State = 1, plus one
        /// child table per master profile.
        /// </summary>
        public byte[] RetrieveMasterProfiles(Dictionary<Guid, int> ids)
        {
            string sqlIn = string.Empty;
            string sqlNotIn = string.Empty;
            int cnt = 1;
            List<SQLiteParameter> prms = new List<SQLiteParameter>();
            foreach (KeyValuePair<Guid, int> entry in ids)
            {
                sqlIn += " (id = @p" + cnt.ToString() + " and Version > @pv" + cnt.ToString() + ") or ";
                sqlNotIn += "(id <> @p" + cnt.ToString() + ") and ";

                prms.Add(new SQLiteParameter("@p" + cnt.ToString(), entry.Key));
                prms.Add(new SQLiteParameter("@pv" + cnt.ToString(), entry.Value));
                cnt++;
            }

            sqlIn = ids.Count == 0 ? "0" : sqlIn.Substring(0, sqlIn.Length - 4);
            sqlNotIn = ids.Count == 0 ? "1" : sqlNotIn.Substring(0, sqlNotIn.Length - 5);
            using (MemoryStream stream = new MemoryStream())
            {
                XmlTextWriter w = new XmlTextWriter(stream, Encoding.Unicode);
                w.Formatting = System.Xml.Formatting.Indented;

                w.WriteStartElement("root");

                // The id filter is parenthesised so that State = 1 applies to both the
                // newer-version and the not-held branches.
                string sql = "select * from MasterProfiles where State = 1 and (" + sqlIn + " or (" + sqlNotIn + "))";

                try
                {
                    using (DbDataReader rdr = DBM.ExecuteReader(sql, prms.ToArray()) as DbDataReader)
                    {
                        while (rdr.Read())
                        {
                            Guid ID = (Guid)rdr["id"];

                            // Master profiles are written as mp elements, not d.
                            // StoreMasterProfiles looks only for mp, so passing it a device or
                            // profile blob finds no items, commits nothing and returns true.
                            w.WriteStartElement("mp");
                            w.WriteAttributeString("id", ID.ToString());
                            writeRecord(w, rdr);
                            writeMasterProfileTable(w, "MasterProfileProfiles", DBM, ID);
                            w.WriteEndElement();
                        }

                        rdr.Close();
                    }
                }
                catch (Exception err)
                {
                    LogWriter.LogSystem(err.ToString());
                }

                w.WriteEndElement();
                w.Flush();

                byte[] ret = Compressor.compress(stream.ToArray(), 1);

                return ret;
            }
        }

        public bool StoreMasterProfiles(string dbPath, byte[] data)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            return StoreMasterProfiles(data);
        }

        /// <summary>
        /// accepts compressed XMLDocument of master profiles to import
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool StoreMasterProfiles(byte[] data)
        {
            if (data.Length == 0)
            {
                return true;
            }

            XmlDocument d = new XmlDocument();
            byte[] b = Compressor.decompress(data);
            MemoryStream m = new MemoryStream(b);
            d.Load(m);

            try
            {
                DBM.BeginTransaction();

                // Selects mp elements under root, matching what RetrieveMasterProfiles writes.
                XmlNodeList devs = d.SelectNodes("//root/mp");

                foreach (XmlNode mp in devs)
                {
                    string id = mp.Attributes["id"].Value;
                    Guid gDID = new Guid(id);

                    List<SQLiteParameter> prms = new List<SQLiteParameter>();

                    prms.Add(new SQLiteParameter("@id", gDID));

                    // The master profile row and its MasterProfileProfiles links are both cleared,
                    // so the rows rebuilt below fully replace the old set.
                    DBM.ExecuteNonQuery("delete from MasterProfiles where id = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from MasterProfileProfiles where MasterProfileID = @id", prms.ToArray());

                    List<SQLiteParameter> devPrms = new List<SQLiteParameter>();
                    string sqlDev = parseRecord(mp.SelectSingleNode("r"), "MasterProfiles", out devPrms);
                    DBM.ExecuteNonQuery(sqlDev, devPrms.ToArray());

                    XmlNodeList tbls = mp.SelectNodes("tbl");
                    foreach (XmlNode tbl in tbls)
                    {
                        string tblNm = tbl.Attributes["name"].Value;

                        XmlNodeList recs = tbl.SelectNodes("r");

                        foreach (XmlNode rec in recs)
                        {
                            List<SQLiteParameter> prmList = new List<SQLiteParameter>();
                            string sql = parseRecord(rec, tblNm, out prmList);
                            DBM.ExecuteNonQuery(sql, prmList.ToArray());
                        }
                    }
                }

                DBM.CommitTransaction();
            }
            catch (Exception err)
            {
                LogWriter.LogSystem(err.ToString());
                DBM.RollbackTransaction();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies input to output in 32 KB chunks until input reports end of stream. Neither stream
        /// is flushed, rewound or closed here.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[32768];
            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                // Read returns 0 at end of stream. That is the only exit, so a stream that never
                // ends keeps this looping.
                if (read <= 0)
                    return;
                output.Write(buffer, 0, read);
            }
        }        

        /// <summary>
        /// Writes one tbl element named after the child table, with one r element per row whose
        /// DeviceID equals the device id.
        /// </summary>
        private void writeDeviceTable(XmlWriter w, string name, DBManager dbm,Guid DEVID)
        {
            w.WriteStartElement("tbl");
            w.WriteAttributeString("name", name);

            // The table name is spliced into the SQL text; only the id is a parameter. The callers
            // here pass fixed table names.
            string sql = "select * from " + name + " where DeviceID = @did";
            SQLiteParameter[] prms = new SQLiteParameter[] { new SQLiteParameter("@did", DEVID) };
            DbDataReader rdr = dbm.ExecuteReader(sql, prms) as DbDataReader;

            while (rdr.Read())
            {
                writeRecord(w, rdr);
            }
            
            w.WriteEndElement();
        }

        /// <summary>
        /// Profile counterpart of writeDeviceTable; rows are matched on ProfileID.
        /// </summary>
        private void writeProfileTable(XmlWriter w, string name, DBManager dbm, Guid PROID)
        {
            w.WriteStartElement("tbl");
            w.WriteAttributeString("name", name);

            string sql = "select * from " + name + " where ProfileID = @pid";
            SQLiteParameter[] prms = new SQLiteParameter[] { new SQLiteParameter("@pid", PROID) };
            DbDataReader rdr = dbm.ExecuteReader(sql, prms) as DbDataReader;

            while (rdr.Read())
            {
                writeRecord(w, rdr);
            }

            w.WriteEndElement();
        }

        /// <summary>
        /// Writes the tbl wrapper for a master profile's child rows.
        /// </summary>
        private void writeMasterProfileTable(XmlWriter w, string name, DBManager dbm, Guid MPID)
        {
            w.WriteStartElement("tbl");
            w.WriteAttributeString("name", name);

            // The query always reads MasterProfileProfiles. name only labels the tbl element, so
            // StoreMasterProfiles inserts the rows into whatever table that label names.
            string sql = "select * from MasterProfileProfiles where MasterProfileID = @mpid";
            SQLiteParameter[] prms = new SQLiteParameter[] { new SQLiteParameter("@mpid", MPID) };
            DbDataReader rdr = dbm.ExecuteReader(sql, prms) as DbDataReader;

            while (rdr.Read())
            {
                writeRecord(w, rdr);
            }

            w.WriteEndElement();
        }
 
        /// <summary>
        /// Serialises the reader's current row as an r element with one f element per column. n
        /// holds the column name and t the .NET type name, and the value is written in a form
        /// parseRecord can turn back into that type.
        /// </summary>
        private void writeRecord(XmlWriter w, DbDataReader rdr)
        {    
            w.WriteStartElement("r");

            for (int i = 0; i < rdr.FieldCount; i++)
            {
                Type fieldType = rdr.GetFieldType(i);
                w.WriteStartElement("f");
                w.WriteAttributeString("n", rdr.GetName(i));
                // The type is stored as its full name, such as System.Int32 or System.Byte[], so
                // parseRecord can resolve it with Type.GetType.
                w.WriteAttributeString("t", fieldType.ToString());

                if (rdr.IsDBNull(i))
                {
                    // NULL is marked only by isn="t" with no content. parseRecord checks that the
                    // attribute exists, not its value.
                    w.WriteAttributeString("isn", "t");
                }
                else
                {
                    // A column whose type matches none of the cases below still gets an f element
                    // with name and type, but no value.
                    if (fieldType == typeof(string))
                    {
                        try
                        {
                            // WriteCData on this writer throws when the text contains the CDATA
                            // terminator. The error is logged and the f element stays empty, so an
                            // import reads the value back as an empty string.
                            w.WriteCData((string)rdr[i]);
                        }
                        catch(Exception err)
                        {
                            LogWriter.LogSystem(err.ToString());
                        }
                    }
                    else if (fieldType == typeof(int))
                    {
                        w.WriteValue((int)rdr[i]);
                    }
                    else if (fieldType == typeof(Guid))
                    {
                        // A Guid is written in its standard hyphenated text form, which the
                        // Guid(string) constructor in parseRecord reads back.
                        w.WriteValue(((Guid)rdr[i]).ToString());
                    }
                    else if (fieldType == typeof(byte[]))
                    {
                        try
                        {
                            // The line breaks inserted into the base64 text are whitespace, which
                            // Convert.FromBase64String skips on import.
                            string b64 = Convert.ToBase64String((byte[])rdr[i], Base64FormattingOptions.InsertLineBreaks);
                            w.WriteCData(b64);
                        }
                        catch(Exception err)
                        {
                            LogWriter.LogSystem(err.ToString());
                        }
                    }
                    else if (fieldType == typeof(double))
                    {
                        w.WriteValue((double)rdr[i]);
                    }
                    else if(fieldType == typeof(bool))
                    {
                        w.WriteValue((bool)rdr[i]);
                    }
                }

                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any quote inside it, so the result is read as
        /// one SQL identifier. For example, my"tbl becomes "my""tbl".
        /// </summary>
        private static string quoteIdentifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Turns one r element into an insert statement with numbered parameters, one per f
        /// element, in document order. prms is replaced with a new list, so the list the caller
        /// passes in is never used.
        /// </summary>
        private string parseRecord(XmlNode xn, string tblName, out List<SQLiteParameter> prms)
        {
            prms = new List<SQLiteParameter>();
            XmlNodeList flds = xn.SelectNodes("f");

            string sql = "insert into " + quoteIdentifier(tblName) + "({0}) values({1})";
            string sqlFields = string.Empty;
            string sqlParams = string.Empty;
            int prmCnt = 1;

            foreach (XmlNode fld in flds)
            {
                // The column name is taken from the XML and quoted, so it must match a column of
                // the target table or the insert fails.
                string fldname = fld.Attributes["n"].Value;
                string prmName = "@f" + prmCnt.ToString();
                prmCnt++;
                sqlFields += quoteIdentifier(fldname) + ", ";
                sqlParams += prmName + ", ";

                // Any isn attribute, whatever its value, makes the field NULL; the type attribute
                // is not read in that case.
                if(fld.Attributes["isn"] != null)
                {
                    prms.Add(new SQLiteParameter(prmName, DBNull.Value));
                }
                else
                {
                    string typ = fld.Attributes["t"].Value;

                    // Resolves the type name written by writeRecord, e.g. "System.Double" to
                    // typeof(double). A name that matches none of the branches below adds no
                    // parameter, even though its placeholder is already in the values list.
                    Type fieldType = Type.GetType(typ);

                    if (fieldType == typeof(string))
                    {
                        prms.Add(new SQLiteParameter(prmName, fld.InnerText));
                    }
                    else if (fieldType == typeof(int))
                    {
                        prms.Add(new SQLiteParameter(prmName, int.Parse(fld.InnerText)));
                    }
                    else if (fieldType == typeof(Guid))
                    {
                        prms.Add(new SQLiteParameter(prmName, new Guid(fld.InnerText)));
                    }
                    else if (fieldType == typeof(byte[]))
                    {
                        byte[] bb = Convert.FromBase64String(fld.InnerText);
                        prms.Add(new SQLiteParameter(prmName, bb));
                    }
                    else if (fieldType == typeof(double))
                    {
                        prms.Add(new SQLiteParameter(prmName, XmlConvert.ToDouble(fld.InnerText)));
                    }
                    else if (fieldType == typeof(bool))
                    {
                        prms.Add(new SQLiteParameter(prmName, bool.Parse(fld.InnerText)));
                    }
                }
            }

            // trim up the fields and params
            sqlFields = sqlFields.Substring(0, sqlFields.Length - 2);
            // With no f elements, both strings are empty and Length - 2 is negative, so Substring
            // throws. Inside the Store methods that lands in their catch and rolls the batch back.
            sqlParams = sqlParams.Substring(0, sqlParams.Length - 2);

            // format the string.
            sql = string.Format(sql, sqlFields, sqlParams);

            // A Devices record with fields id and Version yields: insert into "Devices"("id",
            // "Version") values(@f1, @f2).
            return sql;
        }

        /// <summary>
        /// Reads every device's id and Version through this instance's DBM, mapping a NULL Version
        /// to 0. UpdateUserDatabase and cleanRemovedItems use this form so that each stays on its
        /// own bound instance.
        /// </summary>
        public List<ItemVersion> GetDeviceVersions2(string dbPath)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            List<ItemVersion> ret = new List<ItemVersion>();
            DbDataReader rdr = DBM.ExecuteReader(@"
                select id, Version from 
                    Devices") as DbDataReader;

            while (rdr.Read())
            {
                // Every device becomes an ItemVersion of kind Driver. UpdateUserDatabase routes
                // that kind into the device map.
                ret.Add(new ItemVersion(rdr["Version"] == DBNull.Value ? 0 : (int)rdr["Version"], ItemVersion.ItemType.Driver, (Guid)rdr["id"]));
            }
            rdr.Close();
            return ret;
        }

        /// <summary>
        /// Static variant that opens its own DBManager for dbPath, so it can be called without an
        /// instance.
        /// </summary>
        public static List<ItemVersion> GetDeviceVersions(string dbPath)
        {
            DBManager DBM = new DBManager(dbPath);

            List<ItemVersion> ret = new List<ItemVersion>();
            // had to cast the version because some are null and long doesn't default to 0!
            DbDataReader rdr = DBM.ExecuteReader(@"
                select id, CAST(IFNULL(Version,0) AS int) Version from 
                    Devices") as DbDataReader;

            while (rdr.Read())
            {
                // The SQL CAST combined with IFNULL makes every row return a non-null integer,
                // which is unboxed as long and then narrowed to int.
                ret.Add(new ItemVersion((int)(long)rdr["Version"], ItemVersion.ItemType.Driver, (Guid)rdr["id"]));
            }
            rdr.Close();
            return ret;
        }

        /// <summary>
        /// Only State = 1 profiles are listed, the same subset RetrieveProfiles and
        /// cleanRemovedProfiles work with.
        /// </summary>
        public List<ItemVersion> GetProfileVersions2(string dbPath)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            List<ItemVersion> ret = new List<ItemVersion>();
            DbDataReader rdr = DBM.ExecuteReader(@"
                select id, Version from 
                    Profiles
                where State = 1") as DbDataReader;

            while (rdr.Read())
            {
                ret.Add(new ItemVersion((int)rdr["Version"], ItemVersion.ItemType.Profile, (Guid)rdr["id"]));
            }
            rdr.Close();
            return ret;
        }

        /// <summary>
        /// Static variant of GetProfileVersions2 using a fresh DBManager for dbPath.
        /// </summary>
        public static List<ItemVersion> GetProfileVersions(string dbPath)
        {
            DBManager DBM = new DBManager(dbPath);

            List<ItemVersion> ret = new List<ItemVersion>();
            DbDataReader rdr = DBM.ExecuteReader(@"
                select id, Version from 
                    Profiles
                where State = 1") as DbDataReader;

            while (rdr.Read())
            {
                ret.Add(new ItemVersion((int)rdr["Version"], ItemVersion.ItemType.Profile, (Guid)rdr["id"]));
            }
            rdr.Close();
            return ret;
        }

        /// <summary>
        /// Lists State = 1 master profiles as kind MasterProfile, through this instance's DBM.
        /// </summary>
        public List<ItemVersion> GetMasterProfileVersions2(string dbPath)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            List<ItemVersion> ret = new List<ItemVersion>();
            DbDataReader rdr = DBM.ExecuteReader(@"
                select id, Version from 
                    MasterProfiles
                where State = 1") as DbDataReader;

            while (rdr.Read())
            {
                ret.Add(new ItemVersion((int)rdr["Version"], ItemVersion.ItemType.MasterProfile, (Guid)rdr["id"]));
            }
            rdr.Close();
            return ret;
        }

        /// <summary>
        /// Static variant of GetMasterProfileVersions2 using a fresh DBManager.
        /// </summary>
        public static List<ItemVersion> GetMasterProfileVersions(string dbPath)
        {
            DBManager DBM = new DBManager(dbPath);

            List<ItemVersion> ret = new List<ItemVersion>();
            DbDataReader rdr = DBM.ExecuteReader(@"
                select id, Version from 
                    MasterProfiles
                where State = 1") as DbDataReader;

            while (rdr.Read())
            {
                ret.Add(new ItemVersion((int)rdr["Version"], ItemVersion.ItemType.MasterProfile, (Guid)rdr["id"]));
            }
            rdr.Close();
            return ret;
        }

        /// <summary>
        /// Returns DBVersion from this instance's DBManager, binding to dbPath only if no database
        /// is bound yet.
        /// </summary>
        public int GetDBVersion2(string dbPath)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            return DBM.DBVersion;
        }

        /// <summary>
        /// Opens a new DBManager just to read its DBVersion.
        /// </summary>
        public static int GetDBVersion(string dbPath)
        {
            DBManager DBM = new DBManager(dbPath);

            return DBM.DBVersion;
        }

        /// <summary>
        /// Brings the user database in line with the base database. It gathers the user's item
        /// versions, pulls newer or missing items from the base, stores them into the user
        /// database, and then deletes user items the base no longer lists.
        /// </summary>
        public static void UpdateUserDatabase(string baseDBPath, string userDBPath)
        {          
            DBUtils baseDBUtils = new DBUtils(baseDBPath);
            DBUtils userDBUtils = new DBUtils(userDBPath);

            List<ItemVersion> userVersions = new List<ItemVersion>();

            // Only State = 1 user profiles and master profiles are listed. A base profile whose id
            // the user holds in another state therefore counts as missing and is resent, replacing
            // that user row.
            userVersions.AddRange(userDBUtils.GetDeviceVersions2(userDBPath));
            userVersions.AddRange(userDBUtils.GetProfileVersions2(userDBPath));
            userVersions.AddRange(userDBUtils.GetMasterProfileVersions2(userDBPath));

            Dictionary<Guid, int> devIDs = new Dictionary<Guid, int>();
            Dictionary<Guid, int> profIDs = new Dictionary<Guid, int>();
            Dictionary<Guid, int> mProfIDs = new Dictionary<Guid, int>();

            foreach (ItemVersion iv in userVersions)
            {
                switch (iv.Item)
                {
                    case ItemVersion.ItemType.Driver:
                        // Dictionary.Add throws on a repeated key, so a duplicate id within one
                        // kind stops the update before anything is written.
                        devIDs.Add(iv.Id, iv.Version);
                        break;
                    case ItemVersion.ItemType.Profile:
                        profIDs.Add(iv.Id, iv.Version);
                        break;
                    case ItemVersion.ItemType.MasterProfile:
                        mProfIDs.Add(iv.Id, iv.Version);
                        break;
                }
            }

            // The bool results of the Store calls are not checked. A failed kind is rolled back on
            // its own, and the update continues with the next kind and the clean-up.
            byte[] devs =  baseDBUtils.RetrieveDevices(devIDs);
            userDBUtils.StoreDevices(devs);

            byte[] profiles = baseDBUtils.RetrieveProfiles(profIDs);
            userDBUtils.StoreProfiles(profiles);

            byte[] mProfiles = baseDBUtils.RetrieveMasterProfiles(mProfIDs);
            userDBUtils.StoreMasterProfiles(mProfiles);

            // now, get the list of HIDs/GUIDs in the base database,
            // and do a delete where not in (the list) - this will clean out removed profiles and devices from the user db
            cleanRemovedItems(baseDBUtils, userDBUtils, baseDBPath);
        }

        /// <summary>
        /// Gathers the ids the base database currently holds for each kind and deletes user rows
        /// outside those sets. The versions are read but only the keys are passed on.
        /// </summary>
        private static void cleanRemovedItems(DBUtils baseDBUtils, DBUtils userDBUtils, string baseDBPath)
        {
            List<ItemVersion> baseVersions = new List<ItemVersion>();

            baseVersions.AddRange(baseDBUtils.GetDeviceVersions2(baseDBPath));
            baseVersions.AddRange(baseDBUtils.GetProfileVersions2(baseDBPath));
            baseVersions.AddRange(baseDBUtils.GetMasterProfileVersions2(baseDBPath));

            Dictionary<Guid, int> devIDs = new Dictionary<Guid, int>();
            Dictionary<Guid, int> profIDs = new Dictionary<Guid, int>();
            Dictionary<Guid, int> mProfIDs = new Dictionary<Guid, int>();

            foreach (ItemVersion iv in baseVersions)
            {
                switch (iv.Item)
                {
                    case ItemVersion.ItemType.Driver:
                        devIDs.Add(iv.Id, iv.Version);
                        break;
                    case ItemVersion.ItemType.Profile:
                        profIDs.Add(iv.Id, iv.Version);
                        break;
                    case ItemVersion.ItemType.MasterProfile:
                        mProfIDs.Add(iv.Id, iv.Version);
                        break;
                }
            }

            // Each kind is cleaned in its own transaction, so a failure in one kind does not undo
            // the others.
            cleanRemovedDevices(new List<Guid>(devIDs.Keys), userDBUtils);
            cleanRemovedProfiles(new List<Guid>(profIDs.Keys), userDBUtils);
            cleanRemovedMasterProfiles(new List<Guid>(mProfIDs.Keys), userDBUtils);
        }

        /// <summary>
        /// Deletes user devices whose id is not among the base ids, then deletes child rows whose
        /// DeviceID is not among them. That also removes child rows whose device is already gone.
        /// </summary>
        private static void cleanRemovedDevices(List<Guid> currentDeviceIDs, DBUtils dbUtils)
        {
            try
            {
                dbUtils.DBM.BeginTransaction();
                string sql = string.Empty;
                List<SQLiteParameter> prms = new List<SQLiteParameter>();
                // When the base has no devices, createDeleteStatementParams throws on its empty
                // list. The catch then rolls back, so nothing is deleted from the user database.
                createDeleteStatementParams("id", currentDeviceIDs, out sql, out prms);

                dbUtils.DBM.ExecuteNonQuery("delete from Devices where " + sql, prms.ToArray());

                // The filter is rebuilt on DeviceID with the same parameter names and values,
                // because the child tables key on that column rather than id.
                createDeleteStatementParams("DeviceID", currentDeviceIDs, out sql, out prms);
                dbUtils.DBM.ExecuteNonQuery("delete from DeviceAlternators where " + sql, prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from DeviceActions where " + sql, prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from DeviceHotspots where " + sql, prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from DeviceMappings where " + sql, prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from CustomDeviceData where " + sql, prms.ToArray());

                dbUtils.DBM.CommitTransaction();
            }
            catch
            {
                // Errors are not logged here. The rollback leaves the user's devices as they were,
                // and UpdateUserDatabase gets no signal.
                dbUtils.DBM.RollbackTransaction();
            }
        }

        /// <summary>
        /// Removes State = 1 user profiles whose id is not among the base's State = 1 ids, together
        /// with their child rows. Profiles in other states are left alone.
        /// </summary>
        private static void cleanRemovedProfiles(List<Guid> currentProfileIDs, DBUtils dbUtils)
        {
            try
            {
                dbUtils.DBM.BeginTransaction();
                string sql = string.Empty;
                List<SQLiteParameter> prms = new List<SQLiteParameter>();
                createDeleteStatementParams("id", currentProfileIDs, out sql, out prms);

                // The child tables are cleared first because they find their rows through a
                // subquery on Profiles. Deleting the Profiles rows first would leave that subquery
                // empty and orphan the children.
                dbUtils.DBM.ExecuteNonQuery("delete from ProfileAlternators where ProfileID in (select id from Profiles where State = 1 and " + sql + ")", prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from ProfileActions where ProfileID in (select id from Profiles where State = 1 and " + sql + ")", prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from ProfileMappings where ProfileID in (select id from Profiles where State = 1 and " + sql + ")", prms.ToArray());
                // Runs last, after every child delete that depended on these rows still existing.
                dbUtils.DBM.ExecuteNonQuery("delete from Profiles where State = 1 and " + sql, prms.ToArray());

                dbUtils.DBM.CommitTransaction();
            }
            catch
            {
                dbUtils.DBM.RollbackTransaction();
            }
        }

        /// <summary>
        /// Same pattern as cleanRemovedProfiles for State = 1 master profiles and their
        /// MasterProfileProfiles links, child rows first.
        /// </summary>
        private static void cleanRemovedMasterProfiles(List<Guid> currentMasterProfileIDs, DBUtils dbUtils)
        {
            try
            {
                dbUtils.DBM.BeginTransaction();
                string sql = string.Empty;
                List<SQLiteParameter> prms = new List<SQLiteParameter>();
                createDeleteStatementParams("id", currentMasterProfileIDs, out sql, out prms);

                // The link rows must go before their master profiles, because the subquery finds
                // them through MasterProfiles.
                dbUtils.DBM.ExecuteNonQuery("delete from MasterProfileProfiles where MasterProfileID in (select id from MasterProfiles where State = 1 and " + sql + ")", prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from MasterProfiles where State = 1 and " + sql, prms.ToArray());

                dbUtils.DBM.CommitTransaction();
            }
            catch
            {
                dbUtils.DBM.RollbackTransaction();
            }
        }

        private static void createDeleteStatementParams(string fieldName, List<Guid> ids, out string sqlWhere, out List<SQLiteParameter> prms)
        {
            sqlWhere = string.Empty;
            prms = new List<SQLiteParameter>();
            
            int cnt = 1;

            foreach (Guid id in ids)
            {
                // For ids [A, B] on "id", the result is " (id <> @p1 ) and  (id <> @p2 )" after
                // the trim below, with @p1=A and @p2=B.
                sqlWhere += " (" + fieldName + " <> @p" + cnt.ToString() + " ) and ";
                prms.Add(new SQLiteParameter("@p" + cnt.ToString(), id));
                cnt++;
            }

            // Cuts the trailing " and " (5 characters). With an empty list the string is empty, so
            // Substring throws, and each caller's catch rolls back its transaction.
            sqlWhere = sqlWhere.Substring(0, sqlWhere.Length - 5);
        }
    }
}
