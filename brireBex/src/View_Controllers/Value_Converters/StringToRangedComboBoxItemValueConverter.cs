using brireBex.Model;
using System.Windows;
using System.Windows.Controls;

namespace brireBex.View_Controllers.Value_Converters
{
    /// <summary>
    /// Maps a string value to the ComboBoxItem in the given combo box whose content is that string,
    /// and back again. One item may stand for the no-value value.
    /// </summary>
    class StringToRangedComboBoxItemValueConverter : System.Windows.Data.IValueConverter
    {
        private ComboBox ComboBox;
        private ComboBoxItem NoValueItem { get; set; }
        private string NoValueValue { get; set; }

        /// <summary>
        /// The parameterless constructor is private so the converter can only be made with a combo
        /// box.
        /// </summary>
        private StringToRangedComboBoxItemValueConverter()
        {
            ;
        }

        public StringToRangedComboBoxItemValueConverter(ComboBox comboBox, ComboBoxItem noValueComboBoxItem, string noValueValue = null)
        {
            this.ComboBox = comboBox;
            this.NoValueItem = noValueComboBoxItem;
            this.NoValueValue = noValueValue;
            return;
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This test runs before the item search, so with the default noValueValue a null value
            // selects the no-value item.
            if (value as string == this.NoValueValue)
            {
                return this.NoValueItem;
            }

            foreach (var item in ComboBox.Items)
            {
                string str1 = value as string;
                if (str1 == null)
                {
                    continue;
                }
                ComboBoxItem comboBoxItem = item as ComboBoxItem;
                if (comboBoxItem == null)
                {
                    continue;
                }
                string str2 = comboBoxItem.Content as string;
                if (str2 == null)
                {
                    continue;
                }
                if (str2 == str1)
                {
                    return comboBoxItem;
                }
            }

            // With no matching item, UnsetValue leaves the target property at its default.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A cleared selection is not written back, so the source keeps its previous value.
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            foreach (var item in ComboBox.Items)
            {
                ComboBoxItem comboBoxItem1 = value as ComboBoxItem;
                if(comboBoxItem1 == null)
                {
                    continue;
                }
                ComboBoxItem comboBoxItem2 = item as ComboBoxItem;
                if (comboBoxItem2 == null)
                {
                    continue;
                }
                // Compares by reference, so only an item that is actually in this combo box's list
                // matches.
                if (comboBoxItem2 != comboBoxItem1)
                {
                    continue;
                }
                string str1 = comboBoxItem1.Content as string;
                if (str1 == null)
                {
                    continue;
                }
                string str2 = comboBoxItem2.Content as string;
                if (str2 == null)
                {
                    continue;
                }
                if (str2 != str1)
                {
                    continue;
                }

                // Choosing the no-value item writes noValueValue back instead of the item's text.
                if(comboBoxItem1 == NoValueItem)
                    return this.NoValueValue;
                else
                    return str1;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
