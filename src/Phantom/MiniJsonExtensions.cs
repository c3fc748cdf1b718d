using System.Collections;
using System.Collections.Generic;
 
namespace Phantom
{
    public static class MiniJsonExtensions
    {
        #region Serialization
        /// <summary>
        /// Converts a Hashtable to a json string
        /// </summary>
        /// <param name="obj">Object.</param>
        public static string toJson(this Hashtable obj)
        {
            return MiniJSON.jsonEncode(obj);
        }
 
        /// <summary>
        /// Converts a Dictionary to a json string
        /// </summary>
        /// <param name="obj">Object.</param>
        public static string toJson(this Dictionary<string, string> obj)
        {
            return MiniJSON.jsonEncode(obj);
        }
        #endregion
 
 
        #region Deserialization
        /// <summary>
        /// Decodes a json string into an ArrayList.
        /// </summary>
        /// <returns>The ArrayList from the json.</returns>
        /// <param name="json">Json.</param>
        public static ArrayList arrayListFromJson(this string json)
        {
            return MiniJSON.jsonDecode( json ) as ArrayList;
        }
 
        /// <summary>
        /// Decodes the hashtable from json.
        /// </summary>
        /// <returns>The hashtable from json.</returns>
        /// <param name="json">Json.</param>
        public static Hashtable hashtableFromJson(this string json)
        {
            return MiniJSON.jsonDecode( json ) as Hashtable;
        }
        #endregion
    }
}
