/*
 * Converts between JSON text and plain .NET values through a Newtonsoft JToken tree. Decoding
 * reads one token and FromToken maps it recursively to Hashtable, ArrayList, double, bool, string
 * or null. Encoding builds a tree recursively with ToToken and prints it without indentation. Both
 * directions keep no state, and each nesting level adds one level of recursion.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Phantom
{
    /// <summary>
    /// Untyped JSON: objects as Hashtable, arrays as ArrayList, numbers as double, and strings,
    /// bools and null as themselves.
    /// </summary>
    public static class MiniJSON
    {
        /// <summary>
        /// Parses JSON text into Hashtable/ArrayList/string/double/bool/null; text that is not
        /// JSON gives null.
        /// </summary>
        public static object jsonDecode(string json)
        {
            // Null or empty input returns null, the same as malformed text, so a caller cannot
            // tell missing text from bad JSON.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    // Without this, date-looking strings would become Date tokens; with it they
                    // stay String tokens and come out as their original text.
                    reader.DateParseHandling = DateParseHandling.None;
                    // Fractional numbers are read as double rather than decimal, so the cast in
                    // FromToken gets a double directly.
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    return FromToken(JToken.ReadFrom(reader));
                }
            }
            catch (JsonException)
            {
                // Malformed text raises JsonReaderException, which derives from JsonException, so
                // it returns null instead of throwing.
                return null;
            }
        }

        /// <summary>
        /// Writes dictionaries, lists, strings, numbers, bools and null as JSON; any other value
        /// is written as its text.
        /// </summary>
        public static string jsonEncode(object json)
        {
            return ToToken(json).ToString(Formatting.None);
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Hashtable table = new Hashtable();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        table[property.Name] = FromToken(property.Value);
                    }
                    return table;
                case JTokenType.Array:
                    ArrayList list = new ArrayList();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(FromToken(item));
                    }
                    return list;
                case JTokenType.Integer:
                case JTokenType.Float:
                    // Integer and Float tokens both become double, so 3 decodes as 3.0. Integers
                    // beyond 2^53 lose precision: 9007199254740993 comes back as 9007199254740992.
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    // Any other token type, strings above all, goes through the explicit string
                    // conversion.
                    return (string)token;
            }
        }

        private static JToken ToToken(object value)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }
            // Strings are tested before the IEnumerable branch, because a string enumerates its
            // chars and would otherwise become an array. A char is written as a one-character
            // string.
            if (value is string || value is bool || value is char)
            {
                return new JValue(value);
            }
            // Dictionaries are tested before IEnumerable, because an IDictionary is also
            // enumerable and would otherwise become an array of DictionaryEntry items.
            if (value is IDictionary)
            {
                JObject obj = new JObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    // Keys become invariant text. The key 1 and the key "1" map to the same
                    // property, and the later entry replaces the earlier one.
                    obj[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToToken(entry.Value);
                }
                return obj;
            }
            if (value is IEnumerable)
            {
                JArray array = new JArray();
                foreach (object item in (IEnumerable)value)
                {
                    array.Add(ToToken(item));
                }
                return array;
            }
            // Enums and DateTime are IConvertible too, but they skip this branch and are written
            // by the last line as text, so an enum member is written as its name.
            if (value is IConvertible && !(value is Enum) && !(value is DateTime))
            {
                // Numbers; whole ones are written without a fraction ("4", not "4.0").
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // The bound is below 2^53, where every whole double still casts to long exactly.
                // For example 4.0 is written as 4, 2.5 stays 2.5, and 1e16 is kept as a double.
                if (Math.Floor(number) == number && Math.Abs(number) < 9e15)
                {
                    return new JValue((long)number);
                }
                return new JValue(number);
            }
            return new JValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
