/*
 * Converts between a string and the ComboBoxItem in a given ComboBox whose string Content matches
 * it. One reserved item stands for a chosen no-value string. Convert maps a string to its first
 * matching item. ConvertBack maps the selected item to its content, or to the no-value string when
 * it is the reserved item. Input with no match in either direction gives
 * DependencyProperty.UnsetValue.
 */
using brireBex.Model;
using System.Windows;
using System.Windows.Controls;

namespace brireBex.View_Controllers.Value_Converters
{
    class StringToRangedComboBoxItemValueConverter : System.Windows.Data.IValueConverter
    {
        private ComboBox ComboBox;
        private ComboBoxItem NoValueItem { get; set; }
        private string NoValueValue { get; set; }

        /// <summary>
        /// Private, so any outside caller must supply a combo box.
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
            // This check runs first. With the default null NoValueValue, a null or non-string
            // value maps to NoValueItem.
            if (value as string == this.NoValueValue)
            {
                return this.NoValueItem;
            }

            // Items are scanned in order, so with duplicate contents the first one wins. Only
            // ComboBoxItem entries with string Content can match.
            foreach (var item in ComboBox.Items)
            {
                string valueString = value as string;
                if (valueString == null)
                {
                    continue;
                }
                ComboBoxItem comboBoxItem = item as ComboBoxItem;
                if (comboBoxItem == null)
                {
                    continue;
                }
                string itemContent = comboBoxItem.Content as string;
                if (itemContent == null)
                {
                    continue;
                }
                if (itemContent == valueString)
                {
                    return comboBoxItem;
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null selection gives UnsetValue, so the binding leaves the source unchanged.
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            foreach (var item in ComboBox.Items)
            {
                ComboBoxItem selectedItem = value as ComboBoxItem;
                if(selectedItem == null)
                {
                    continue;
                }
                ComboBoxItem listItem = item as ComboBoxItem;
                if (listItem == null)
                {
                    continue;
                }
                // This is a reference comparison, so the selected item must be an actual member of
                // this box's Items and not just an equal-looking item.
                if (listItem != selectedItem)
                {
                    continue;
                }
                string selectedContent = selectedItem.Content as string;
                if (selectedContent == null)
                {
                    continue;
                }
                string listContent = listItem.Content as string;
                if (listContent == null)
                {
                    continue;
                }
                if (listContent != selectedContent)
                {
                    continue;
                }

                // The reserved item, if its Content is a string, returns NoValueValue instead of
                // its displayed text. By default that value is null.
                if(selectedItem == NoValueItem)
                    return this.NoValueValue;
                else
                    return selectedContent;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
