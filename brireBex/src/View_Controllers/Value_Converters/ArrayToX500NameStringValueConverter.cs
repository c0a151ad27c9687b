/*
 * Converts between a list of preference keys and a slash-separated name string such as
 * "/CN=x/O=y". Convert walks each child array, takes its first item as a two-entry key/value array
 * and appends "/key=value", skipping any child that lacks that shape. ConvertBack splits the text
 * on '/' and '=' and builds one PreferenceKey per part from the first subkey prototype of the root
 * prototype given to the constructor, nesting each pair the way Convert reads it.
 * RootPreferenceKey is passed unchanged to every key ConvertBack builds.
 */
using System;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Data;

using brireBex.Model;
using brireBex.Prototype;
using Functional;

namespace brireBex.View_Controllers.Value_Converters
{
    class ArrayToX500NameStringValueConverter : IValueConverter
    {
        /// <summary>
        /// Stays null when the root prototype has no subkeys, in which case ConvertBack returns
        /// null for every input.
        /// </summary>
        private PFMKeyPrototype SubArrayPrototype;

        public PreferenceKey RootPreferenceKey { get; set; }

        public ArrayToX500NameStringValueConverter(PFMKeyPrototype rootPrototype)
        {
            PFMKeyPrototype nextLevelSubkeyPrototype = rootPrototype.Subkeys?.FirstOrDefault();
            if (nextLevelSubkeyPrototype != null)
            {
                this.SubArrayPrototype = nextLevelSubkeyPrototype;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is BindingList<PreferenceKey> list))
            {
                return null;
            }

            string convertedString = "";
            foreach (object child in list)
            {
                // Only children whose prototype kind is array are read. Each must hold a list
                // whose first item is itself an array of exactly two string-valued keys.
                if (child is PreferenceKey childAsPreferenceKey && childAsPreferenceKey.Prototype.Kind == PFMKeyPrototype.Kinds.array)
                {
                    if (childAsPreferenceKey.Value is BindingList<PreferenceKey> childAsList)
                    {
                        if (childAsList.FirstOrDefault() is PreferenceKey pairKey)
                        {
                            if (pairKey.Prototype.Kind == PFMKeyPrototype.Kinds.array)
                            {
                                if (pairKey.Value is BindingList<PreferenceKey> pairItems)
                                {
                                    if (pairItems.Count() == 2 &&
                                        pairItems[0] is PreferenceKey key &&
                                        pairItems[1] is PreferenceKey valueKey)
                                    {
                                        if (key.Value is string keyString && valueKey.Value is string valueString)
                                        {
                                            // Each pair adds a leading slash, so pairs ("CN","x")
                                            // and ("O","y") give "/CN=x/O=y".
                                            convertedString += $"/{keyString}={valueString}";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // An empty list, or one in which no child fits the shape, yields an empty string
            // rather than null.
            return convertedString;
        }

        // ConvertBack function for string to BindingList<PreferenceKey>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string stringValue))
            {
                return null;
            }

            // Unwrap optional
            if (!(this.SubArrayPrototype is PFMKeyPrototype unwrappedSubArrayPrototype))
            {
                return null;
            }

            // ignore blank string value
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            // Empty parts are dropped, so leading, trailing and doubled slashes are ignored:
            // "/CN=x//O=y/" gives "CN=x" and "O=y".
            List<string> splitArr = stringValue.Split(new char[] { '/' }, int.MaxValue, StringSplitOptions.RemoveEmptyEntries).ToList();

            BindingList<PreferenceKey> array = new BindingList<PreferenceKey>();
            foreach (string element in splitArr)
            {
                // The limit of 2 keeps later equals signs in the value, so "CN=a=b" gives key "CN"
                // and value "a=b". Empty pieces are dropped, so "CN=" and "=CN" both give key "CN"
                // with value "", and a lone "=" gives nothing and is skipped.
                List<string> keyAndValue = element.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries).ToList();

                List<object> dictElement = new List<object>();
                if (keyAndValue.Count() >= 1)
                {
                    dictElement.Add(keyAndValue[0]);

                    string attributeValue;
                    if (keyAndValue.Count == 2)
                    {
                        attributeValue = keyAndValue[1];
                    }
                    else
                    {
                        attributeValue = "";
                    }
                    dictElement.Add(attributeValue);
                    // The pair is wrapped in a one-item list, matching the nesting Convert
                    // expects: child, then an array item, then key and value.
                    PreferenceKey dictElementAsKey = new PreferenceKey(unwrappedSubArrayPrototype, new List<object>() { dictElement }, RootPreferenceKey);
                    array.Add(dictElementAsKey);
                }
            }

            // ignore empty converted BindingList
            if (array.Count() == 0)
            {
                // Text with no usable part, such as "/" or "=", returns UnsetValue, so the binding
                // leaves the source unchanged instead of writing an empty list.
                return DependencyProperty.UnsetValue;
            }

            return array;
        }
    }
}
