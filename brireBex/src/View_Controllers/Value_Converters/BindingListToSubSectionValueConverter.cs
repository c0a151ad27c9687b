/*
 * Presents only the keys of one prototype from a larger list. Convert wraps the bound BindingList
 * in a BindingListSubSection whose predicate keeps a key when its Prototype is equal, by ==, to
 * the prototype passed to the constructor. Values that are not such a list, and a null prototype,
 * give null. ConvertBack throws NotSupportedException, so the converter serves only bindings that
 * read from the source.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.ComponentModel;
using System.Globalization;

using brireBex.Model;
using brireBex.Prototype;
using brireBex.Helpers;

namespace brireBex.View_Controllers.Value_Converters
{
    class BindingListToSubSectionValueConverter : IValueConverter
    {
        private PFMKeyPrototype subSectionPreferenceKeyPrototype;
        internal BindingListToSubSectionValueConverter(PFMKeyPrototype subSectionPreferenceKeyPrototype)
        {
            this.subSectionPreferenceKeyPrototype = subSectionPreferenceKeyPrototype;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is BindingList<PreferenceKey> preferenceKeys))
            {
                return null;
            }

            // Unwrap optional
            if (!(this.subSectionPreferenceKeyPrototype is PFMKeyPrototype unwrappedSubSectionPreferenceKeyPrototype))
            {
                return null;
            }
            return new BindingListSubSection<PreferenceKey>(preferenceKeys)
            {
                Predicate = (PreferenceKey filteredPreferenceKey) => filteredPreferenceKey.Prototype == unwrappedSubSectionPreferenceKeyPrototype
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
