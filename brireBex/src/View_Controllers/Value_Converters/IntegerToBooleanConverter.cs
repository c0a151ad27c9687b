/*
 * Maps a 64-bit integer to a flag: positive values become true, and zero and negative values
 * become false. On the way back, true and false become 1 and 0 as long.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

using Functional;

using brireBex.Model;
using brireBex.Prototype;

namespace brireBex.View_Controllers.Value_Converters
{
    class IntegerToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Shared creates one instance on its first read and returns that same instance afterwards.
        /// </summary>
        static IntegerToBooleanConverter shared;
        public static IntegerToBooleanConverter Shared
        {
            get
            {
                if (shared == null)
                {
                    shared = new IntegerToBooleanConverter();
                }
                return shared;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed Int64 matches, so an int or any other numeric type gives null.
            if (!(value is Int64 longValue))
            {
                return null;
            }

            return longValue > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool boolValue))
            {
                return null;
            }

            // Casting both branches to long keeps the boxed result an Int64, the same type Convert
            // accepts.
            return boolValue ? (long)1 : (long)0;
        }
    }
}
