using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BatchPDFCommand.Core
{
    /// <summary>
    /// A simple encryption procesor that process simple data object which
    /// can be collected to a JSON format string.
    /// </summary>
    public static class SimpleCryptor
    {
        /// <summary>
        /// Encrypt simple data object by encoding the JSON format string to
        /// hex-decimal format.
        /// </summary>
        /// <param name="simpleData">A simple data object. Simple data fields together with their values 
        /// will be translated to JSON format strings.</param>
        /// <returns>The encrypted string to be encoded to hex decimal string </returns>
        public static string Encrypt(object simpleData)
        {
            // One JSON-like name:value pair per public property, in reflection order.
            var arr = from prop in (simpleData.GetType()).GetProperties()
                        select prop.Name + ":" + Extensions.ToSimpleJson(prop.GetValue(simpleData, null));
            string json = "{" + string.Join(",", arr) + "}";

            var bytes = Encoding.UTF8.GetBytes(json);

            // remove all the "-" from the string
            var result = BitConverter.ToString(bytes).ToLower().Replace("-", string.Empty);
            return result;
        }

        /// <summary>
        /// Decrypt a hex-decimal string to a JSON format string and parse the string to a 
        /// simple data type object.
        /// </summary>
        /// <param name="encodedSimpleJson">Encrypted string by calling SimpleCryptor.Encrypt method</param>
        /// <param name="simpleObj">An created simple data type object</param>
        public static object Decrypt(string encodedSimpleJson, object simpleObj)
        {
            // The input must be hex produced by Encrypt.
            var decoded = Helper.StringToByteArray(encodedSimpleJson);
            string json = Encoding.UTF8.GetString(decoded);
            return Extensions.FromSimpleJson(simpleObj, json);
        }

    }
}
