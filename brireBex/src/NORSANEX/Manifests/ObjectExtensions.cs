/*
 * Offers one helper that reads any boxed integral number as a long, so callers need not care which
 * integer type a parser produced.
 */
namespace NORSANEX.Manifests
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// True for a boxed integral value that fits a long; false for null and anything else.
        /// </summary>
        public static bool TryGetInt64(this object value, out long result)
        {
            switch (value)
            {
                case long longValue: result = longValue; return true;
                case int intValue: result = intValue; return true;
                case short shortValue: result = shortValue; return true;
                case sbyte sbyteValue: result = sbyteValue; return true;
                case byte byteValue: result = byteValue; return true;
                case ushort ushortValue: result = ushortValue; return true;
                case uint uintValue: result = uintValue; return true;
                // A ulong above long.MaxValue, such as 2^63, cannot be represented, so it falls
                // through to the default arm and returns false with result 0.
                case ulong ulongValue when ulongValue <= long.MaxValue: result = (long)ulongValue; return true;
                default: result = 0; return false;
            }
        }
    }
}
