using System;
using System.Collections.Generic;
using System.Text.Json;
using brireBex.Extensions;

namespace brireBex.Helpers
{
    internal class JSONToFrameworkHelper
    {
        internal static Dictionary<string, object> DictionaryFromJSONData(byte[] fileData)
        {
            try
            {
                // Any parse failure, or a root that is not a JSON object (for example an array),
                // ends in a null return because the catch swallows every exception.
                using var jsonDocument = JsonDocument.Parse(fileData);
                var dictionary = ObjectFromJSONElement(jsonDocument.RootElement) as Dictionary<string, object>;
                if (dictionary is not null)
                {
                    // StripNulls runs only on a successful object root, after
                    // ObjectFromJSONElement has mapped JSON null to a C# null.
                    dictionary.StripNulls();
                    return dictionary;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// See https://learn.microsoft.com/en-us/dotnet/api/system.text.json.jsonvaluekind
        /// </summary>
        internal static object ObjectFromJSONElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var jsonObject = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject())
                    {
                        // A repeated property name keeps the last value, because the indexer
                        // overwrites the earlier one.
                        jsonObject[property.Name] = ObjectFromJSONElement(property.Value);
                    }
                    return jsonObject;
                case JsonValueKind.Array:
                    var jsonArray = new List<object>();
                    foreach (var subelement in element.EnumerateArray())
                    {
                        jsonArray.Add(ObjectFromJSONElement(subelement));
                    }
                    return jsonArray;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    // A number like 5 becomes an int, 3000000000 stays a long, and 1.5 fails
                    // TryGetInt64 and becomes a double.
                    if (element.TryGetInt64(out var intValue))
                    {
                        // Defaults to 64-bit integer because it will turn into a native 
                        // number when it is serialized again for writing.

                        // If current value is not in a 32-bit integer range, we leave it
                        // as 64-bit integer.
                        if (intValue > Int32.MaxValue || intValue < Int32.MinValue)
                            return intValue;

                        // Otherwise - it is safe to cast to int32.
                        return (int)intValue;
                    }

                    if (element.TryGetDouble(out var doubleValue))
                    {
                        return doubleValue;
                    }

                    // We should not be here, number literal did not parse as a number.
                    return element.GetRawText();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.Undefined:
                default:
                    return null;
            }
        }
    }
}
