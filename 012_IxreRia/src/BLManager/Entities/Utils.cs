using System;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.Common;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Database and image helpers.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Every member of this class is static, so an instance holds no state.
        /// </summary>
        public Utils()
        {
        }

        /// <summary>
        /// Creates BMP picture.
        /// </summary>
        /// <param name="byteArrayIn">BMP picture.</param>
        static public Bitmap ByteArrayToImage(byte[] byteArrayIn)
        {
            // The stream is not disposed because Image.FromStream needs it to stay open for the
            // life of the bitmap.
            MemoryStream ms = new MemoryStream(byteArrayIn);
            Bitmap returnImage = (Bitmap)Image.FromStream(ms); 
            return returnImage;
        }

        /// <summary>
        /// Converts a DataReader into XML
        /// </summary>
        /// <param name="w">The XML document to place the reults into.</param>
        /// <param name="rdr">The reader containing the rows to add.</param>
        static public void GetTableXML(ref XmlWriter w, DbDataReader rdr)
        {
            int iFieldCount = rdr.FieldCount;
            Dictionary<int, string> dctFields = new Dictionary<int, string>();

            // Column names are cached by ordinal once, so each row can be written in the same
            // column order.
            for (int iCounter = 0; iCounter < iFieldCount; iCounter++)
            {
                dctFields.Add(iCounter, rdr.GetName(iCounter));
            }

            while (rdr.Read())
            {
                // Each row becomes an element named r, and each field becomes an element named f.
                // Its attributes are n for the name, v for the value, t for the CLR type name and
                // z for the null flag. GetInsertStatement reads this same layout.
                w.WriteStartElement("r");
                foreach (KeyValuePair<int, string> C in dctFields)
                {
                    w.WriteStartElement("f");
                    w.WriteAttributeString("n", C.Value);
                    Type t = rdr.GetFieldType(C.Key);
                    // The v attribute is written only for non-null values. z records the null
                    // state.
                    if (!rdr.IsDBNull(C.Key))
                    {
                        string value;
                        // Only these types can be written. Any other column type, such as
                        // DateTime, throws and stops the export partway through.
                        if (t == typeof(Guid))
                            value = ((Guid)rdr[C.Key]).ToString();
                        else if (t == typeof(Int32))
                            value = ((Int32)rdr[C.Key]).ToString();
                        else if (t == typeof(Double))
                            value = ((Double)rdr[C.Key]).ToString();
                        else if (t == typeof(String))
                            value = (String)rdr[C.Key];
                        else if (t == typeof(byte[]))
                        {
                            byte[] by = (byte[])rdr[C.Key];
                            // Binary data is Base64 so it fits in an attribute.
                            value = Convert.ToBase64String(by);
                        }
                        else if (t == typeof(bool))
                            value = ((bool)rdr[C.Key]).ToString();
                        else
                            throw new ApplicationException("Data type was not handled");

                        w.WriteAttributeString("v", value);
                    }
                    // The full type name, such as System.Int32, lets Type.GetType resolve it on
                    // import without an assembly name.
                    w.WriteAttributeString("t", t.ToString());
                    w.WriteAttributeString("z", rdr.IsDBNull(C.Key) ? "1" : "0");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
        }

        /// <summary>
        /// Prepares an insert SQL statement from XML datagen
        /// </summary>
        /// <param name="prms">The current parameter context (is passed by reference and must be empty).</param>
        /// <param name="tblName">The name of the table to insert to.</param>
        /// <param name="xNode">The XML node that contains the data to insert.</param>
        /// <returns>An SQL insert statement.</returns>
        static public string GetInsertStatement(ref List<SQLiteParameter> prms, string tblName, XmlNode xNode)
        {
            string ret = "insert into " + tblName;

            string lstFields = string.Empty;
            string lstValues = string.Empty;

            // Only direct f children of the row node are read.
            XmlNodeList fields = xNode.SelectNodes("./f");
            foreach (XmlNode N in fields)
            {
                string name = N.Attributes["n"].Value;
                // The name goes into the SQL text itself, so it is limited to letters, digits and
                // underscores. Anything else throws before any SQL is built.
                if (!IsFieldName(name))
                    throw new ApplicationException("Field name was not handled");
                string type = N.Attributes["t"].Value;
                // Any z value other than "0" counts as null. A missing z or n attribute throws a
                // NullReferenceException.
                bool isNull = N.Attributes["z"].Value != "0";
                object value;

                if (!isNull)
                {
                    string strValue = N.Attributes["v"].Value;

                    // An unknown type name makes Type.GetType return null, which falls through to
                    // the "not handled" exception.
                    Type T = Type.GetType(type);
                    if (T == typeof(Guid))
                        value = new Guid(strValue);
                    else if (T == typeof(Int32))
                        value = Int32.Parse(strValue);
                    else if (T == typeof(Double))
                        value = Double.Parse(strValue);
                    else if (T == typeof(String))
                        value = strValue;
                    else if (T == typeof(byte[]))
                        value = Convert.FromBase64String(strValue);
                    else if (T == typeof(bool))
                        value = Boolean.Parse(strValue);
                    else
                        throw new ApplicationException("Data type was not handled");
                }
                else
                {
                    value = DBNull.Value;
                }
                lstFields += name + ", ";
                lstValues += "@" + name + ", ";
                // Values are passed as parameters named after the columns, so a row with the
                // columns id and Name gives "insert into T (id, Name) values(@id, @Name)".
                prms.Add(new SQLiteParameter("@" + name, value));
            }
            // This strips the trailing ", ". A row with no f elements makes Substring throw.
            ret += " (" + lstFields.Substring(0, lstFields.Length - 2) + ") values(" + lstValues.Substring(0, lstValues.Length - 2) + ")";
            return ret;
        }

        /// <summary>
        /// Checks that a field name consists only of letters, digits and underscores,
        /// so that it can serve both as a column name and as a parameter name.
        /// </summary>
        private static bool IsFieldName(string name)
        {
            // This accepts Unicode letters and digits, not only ASCII ones.
            if (string.IsNullOrEmpty(name))
                return false;
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces a parameter value with the specified value.
        /// </summary>
        /// <param name="prms">The current parameter list (passed by reference, should have been built from XML).</param>
        /// <param name="paramName">The parameter name (with or without the prefixed @).</param>
        /// <param name="value">The new value.</param>
        static public void ReplaceParamValue(ref List<SQLiteParameter> prms, string paramName, object value)
        {
            foreach (SQLiteParameter prm in prms)
            {
                // This matching ignores case and works with or without the @ prefix. Only the
                // first match is changed. A name that is not found is silently ignored.
                if (prm.ParameterName.Equals(paramName, StringComparison.InvariantCultureIgnoreCase)
                    ||
                    prm.ParameterName.Equals("@" + paramName, StringComparison.InvariantCultureIgnoreCase))
                {
                    prm.Value = value;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the parameter value for the specified parameter
        /// </summary>
        /// <param name="prms">The current parameter context (must be built from XML).</param>
        /// <param name="paramName">The name of the desired parameter to return the value for.</param>
        /// <returns>The current value of the desired parameter (may be null).</returns>
        static public object GetParamValue(ref List<SQLiteParameter> prms, string paramName)
        {
            foreach (SQLiteParameter prm in prms)
            {
                if (prm.ParameterName.Equals(paramName, StringComparison.InvariantCultureIgnoreCase)
                    ||
                    prm.ParameterName.Equals("@" + paramName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return prm.Value;
                }
            }
            // Null here means no parameter has that name. A stored SQL NULL comes back as
            // DBNull.Value instead.
            return null;
        }
    }
}
