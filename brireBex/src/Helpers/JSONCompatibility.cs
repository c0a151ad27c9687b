/*
 * Converts .NET values into a JSON-compatible tree of bools, numbers, strings, List<object> and
 * Dictionary<string, object>, and turns such a tree into indented UTF-8 JSON bytes. MakeCompatible
 * must run before SerializeToPrettyPrintedData, because the serializer's walk accepts only
 * primitive numbers, bools, strings, lists and string-keyed dictionaries. A raw DateTime, a byte
 * array or a dictionary holding a null value makes that walk throw. DataFromJSONCompatible and
 * DateFromJSONCompatible reverse the Base64 and date-string encodings that MakeCompatible
 * produces, and they return null instead of throwing on input they cannot read. Unsupported input
 * raises the nested UnsupportedType error, which carries the offending object.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace brireBex.Helpers
{
    /// <summary>
    /// Helpers for converting objects to and from JSON-compatibility. JSON-compatible
    /// values are bools, numbers, strings, arrays, and dictionaries.
    /// </summary>
    class JSONCompatibility
    {
        /// <summary>Convert an object to JSON-compatibility.</summary>
        public static object MakeCompatible(object @object)
        {
            // Already JSON-compatible
            if (@object is bool || @object is string || @object is int || @object is double)
            { return @object; }
            // Other numbers
            if (
                @object is sbyte ||
                @object is byte ||
                @object is short ||
                @object is ushort ||
                @object is int ||
                @object is uint ||
                @object is long ||
                @object is ulong ||
                @object is float
            )
            { return @object; }
            // DateTime
            if (@object is DateTime)
            {
                var date_object = (DateTime)@object;
                // Converting to UTC first makes K write "Z", so the result is a second-precision
                // ISO 8601 string ending in Z, and fractional seconds are dropped. ToUniversalTime
                // treats a value whose Kind is Unspecified as local time.
                var string_value = date_object.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ssK");
                return string_value;
            }
            // Data
            if (@object is Byte[] data_array)
            {
                // Bytes are stored as a Base64 string, with each 3 input bytes becoming 4
                // characters; for example, 5 bytes give 8 characters with one '=' pad.
                // DataFromJSONCompatible reverses this.
                var string_value = Convert.ToBase64String(data_array);
                return string_value;
            }
            // Strings, Lists and Dictionaries
            if (@object is string)
            { return @object; }
            // Lists are rebuilt element by element into a new List<object>, converting each
            // element recursively. A null element matches none of the type checks and ends at the
            // final throw.
            if (@object is System.Collections.IList)
            {
                var list = @object as System.Collections.IList;
                var output_array = new List<object>();
                foreach (var element in list)
                {
                    output_array.Add(MakeCompatible(element));
                }
                return output_array;
            }
            if (@object is System.Collections.IDictionary)
            {
                var dictionary = @object as System.Collections.IDictionary;
                var output_dictionary = new Dictionary<string, object>();
                foreach (System.Collections.DictionaryEntry key_value_pair in dictionary)
                {
                    // Only string keys are accepted because JSON object names are strings. The
                    // exception carries the whole dictionary, not the offending key.
                    if (key_value_pair.Key is not string key)
                    {
                        throw new JSONCompatibilityError.UnsupportedType(@object);
                    }

                    var value = key_value_pair.Value;
                    // Null values are dropped rather than kept, so the output dictionary can have
                    // fewer entries than the input. This also keeps the result acceptable to
                    // JsonNodeFromCompatibleObject, which rejects null values.
                    if (value is not null)
                    {
                        output_dictionary[key] = MakeCompatible(value);
                    }
                }
                return output_dictionary;
            }
            // Everything else
            throw new JSONCompatibilityError.UnsupportedType(@object);
        }

        /// <summary>
        /// Returns the bytes of a byte array, or the decoded bytes of a Base64 string. Any other
        /// type, or a string that is not valid Base64, yields null.
        /// </summary>
        public static byte[] DataFromJSONCompatible(object @object)
        {
            if (@object is byte[] data_object)
            { return data_object; }
            if (@object is string string_object)
            {
                try
                {
                    var output_data = Convert.FromBase64String(string_object);
                    return output_data;
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a DateTime as it is, or parses a string. RoundtripKind keeps a trailing Z as
        /// DateTimeKind.Utc, so strings written by MakeCompatible come back as UTC. Unparseable
        /// strings and other types yield null.
        /// </summary>
        public static DateTime? DateFromJSONCompatible(object @object)
        {
            if (@object is DateTime date_object)
            { return date_object; }
            if (@object is string string_object)
            {
                var date_parsed = DateTime.TryParse(
                    string_object, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind, out var output_date);
                if (date_parsed) { return output_date; }
            }
            return null;
        }

        public static byte[] SerializeToPrettyPrintedData(object compatibleObject)
        {
            // Relaxed escaping writes non-ASCII text and characters such as <, > and & literally
            // instead of escaping them, and WriteIndented gives the pretty-printed layout.
            var options = new JsonSerializerOptions
            {
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                WriteIndented = true,
            };
            var jsonNode = JsonNodeFromCompatibleObject(compatibleObject);
            var jsonString = jsonNode.ToJsonString(options);
            var utf8Data = System.Text.Encoding.UTF8.GetBytes(jsonString);
            return utf8Data;
        }

        /// <summary>
        /// Builds a JsonNode tree by mirroring the compatible object recursively. The type checks
        /// run in order, and anything unmatched, including null, throws UnsupportedType.
        /// </summary>
        private static JsonNode JsonNodeFromCompatibleObject(object compatibleObject)
        {
            if (compatibleObject is bool) return JsonValue.Create((bool)compatibleObject);
            if (compatibleObject is sbyte) return JsonValue.Create((sbyte)compatibleObject);
            if (compatibleObject is byte) return JsonValue.Create((byte)compatibleObject);
            if (compatibleObject is short) return JsonValue.Create((short)compatibleObject);
            if (compatibleObject is ushort) return JsonValue.Create((ushort)compatibleObject);
            if (compatibleObject is int) return JsonValue.Create((int)compatibleObject);
            if (compatibleObject is uint) return JsonValue.Create((uint)compatibleObject);
            if (compatibleObject is long) return JsonValue.Create((long)compatibleObject);
            if (compatibleObject is ulong) return JsonValue.Create((ulong)compatibleObject);
            if (compatibleObject is float) return JsonValue.Create((float)compatibleObject);
            if (compatibleObject is double) return JsonValue.Create((double)compatibleObject);
            if (compatibleObject is string) return JsonValue.Create((string)compatibleObject);
            if (compatibleObject is System.Collections.IList)
            {
                var list = compatibleObject as System.Collections.IList;
                var output_array = new JsonArray();
                foreach (var element in list)
                {
                    output_array.Add(JsonNodeFromCompatibleObject(element));
                }
                return output_array;
            }
            if (compatibleObject is System.Collections.IDictionary)
            {
                var dictionary = compatibleObject as System.Collections.IDictionary;
                var output_dictionary = new JsonObject();
                foreach (System.Collections.DictionaryEntry key_value_pair in dictionary)
                {
                    // Unlike in MakeCompatible, a null value is rejected here along with
                    // non-string keys, so the input must already have passed through
                    // MakeCompatible.
                    if (key_value_pair.Key is not string key ||
                        key_value_pair.Value is not object value)
                    {
                        throw new JSONCompatibilityError.UnsupportedType(compatibleObject);
                    }

                    output_dictionary[key] = JsonNodeFromCompatibleObject(value);
                }
                return output_dictionary;
            }
            throw new JSONCompatibilityError.UnsupportedType(compatibleObject);
        }

        /// <summary>
        /// Base error type for this helper. It sets no message, so callers identify a failure by
        /// its nested type and its Object property.
        /// </summary>
        public class JSONCompatibilityError : Exception
        {
            public class UnsupportedType : JSONCompatibilityError
            {
                public object Object { get; }
                public UnsupportedType(object @object)
                {
                    Object = @object;
                }
            }
        }
    }
}
