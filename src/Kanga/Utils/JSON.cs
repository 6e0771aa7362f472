/*
 * Decodes JSON text with Json.NET into Hashtable, ArrayList and plain values by walking the token
 * tree recursively, and encodes such objects back with Json.NET's serializer.
 */
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kanga.Utils
{
    /// <summary>
    /// JSON to Hashtable, ArrayList, int (whole numbers), double, string and bool, and back.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Null when the text is not JSON.
        /// </summary>
        public static object JsonDecode(string json)
        {
            try
            {
                return Decode(JToken.Parse(json));
            }
            catch (JsonException)
            {
                // Json.NET's reader errors derive from JsonException, so text that is not JSON
                // gives null, the same result as the text "null".
                return null;
            }
        }

        private static object Decode(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Hashtable table = new Hashtable();
                    foreach (JProperty property in ((JObject) token).Properties())
                    {
                        // Each property's value is decoded recursively, so nested objects become
                        // nested Hashtables.
                        table[property.Name] = Decode(property.Value);
                    }
                    return table;
                case JTokenType.Array:
                    ArrayList list = new ArrayList();
                    foreach (JToken item in token)
                    {
                        list.Add(Decode(item));
                    }
                    return list;
                case JTokenType.Integer:
                    // JSON 3 becomes the int 3, while 3.0 is a Float token and becomes the double
                    // 3.0.
                    return (int) (long) token;
                case JTokenType.Float:
                    return (double) token;
                case JTokenType.String:
                    return (string) token;
                case JTokenType.Boolean:
                    return (bool) token;
            }
            // Every other token type, including JSON null, gives null.
            return null;
        }

        public static string JsonEncode(object json)
        {
            // Hashtables and ArrayLists serialize back as JSON objects and arrays.
            return JsonConvert.SerializeObject(json);
        }
    }
}
