/*
 * Converts byte arrays to lowercase hex text with no separators and parses such text back,
 * accepting an optional 0x prefix.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace brireBex.View_Controllers.Value_Converters
{
    class DataToHexStringValueTransformer : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Byte[] data))
            {
                return null;
            }

            // BitConverter writes "0A-FF" for bytes 0x0A and 0xFF; dropping the dashes and
            // lowering the case gives "0aff".
            return BitConverter.ToString(data).Replace("-", string.Empty).ToLower();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string stringData))
            {
                return null;
            }

            // The prefix test is case-insensitive, so "0X0aff" and "0x0aff" both become "0aff".
            if (stringData.ToLower().StartsWith("0x"))
            {
                stringData = stringData.Substring(2, stringData.Length - 2);
            }
            
            // An empty input gives null. An odd length is a byte still being typed: valid hex so
            // far gives UnsetValue, which leaves the source as it was, so "abc" keeps "ab".
            if (stringData.Length == 0)
            {
                return null;
            }
            if (stringData.Length % 2 != 0)
            {
                // The padded copy is parsed only to test the digits: "abz" becomes "abz0", whose
                // pair "z0" fails, so the result is null.
                return ConvertBack(stringData + "0", targetType, parameter, culture) == null ? null : System.Windows.DependencyProperty.UnsetValue;
            }

            int hexLen = stringData.Length;
            byte[] ba = new byte[hexLen / 2];
            // Each two-character pair is parsed in base 16 into the byte at half its offset, so
            // "0aff" fills ba[0] with 0x0A and ba[1] with 0xFF. Any pair that is not hex makes the
            // whole result null.
            for (int i = 0; i < hexLen; i += 2)
            {
                try
                {
                    ba[i / 2] = System.Convert.ToByte(stringData.Substring(i, 2), 16);
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            return ba;
        }
    }
}
