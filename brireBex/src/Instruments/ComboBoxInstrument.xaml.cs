/*
 * Shows a preference key as an editable combo box whose drop-down lists the prototype's
 * suggestions and whose text is tied to the key's value. BindViews, UnbindViews and GetTextControl
 * fill in hooks of TextBasedInstrument, and both bindings pass values through the instrument's
 * ValueConverter when one is set.
 */
using brireBex.Model;
using brireBex.View_Controllers.Value_Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace brireBex.Instruments
{
    /// <summary>
    /// Interaction logic for ComboBoxInstrument.xaml
    /// </summary>
    public partial class ComboBoxInstrument : TextBasedInstrument
    {
        public ComboBoxInstrument()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless the DataContext is a PreferenceKey. The suggestions flow one way
        /// into the list, while the text uses the caller's mode, writes back on every keystroke,
        /// and shows an empty string when the value is null.
        /// </summary>
        protected override void BindViews(BindingMode bindingMode = BindingMode.Default)
        {
            if (!(this.DataContext is PreferenceKey key))
                return;

            Binding comboBoxBinding = new Binding
            {
                Mode = BindingMode.OneWay,
                Converter = ConverterForComboBoxSelectedBinding(),
                Path = new PropertyPath("Prototype.Suggestions")
            };
            Binding valueBinding = new Binding
            {
                Mode = bindingMode,
                Converter = ValueConverter,
                Path = new PropertyPath(nameof(PreferenceKey.Value)),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                TargetNullValue = string.Empty
            };

            _ValueComboBox.SetBinding(ItemsControl.ItemsSourceProperty, comboBoxBinding);
            _ValueComboBox.SetBinding(System.Windows.Controls.ComboBox.TextProperty, valueBinding);
        }

        protected override void UnbindViews()
        {
            BindingOperations.ClearBinding(_ValueComboBox, ItemsControl.ItemsSourceProperty);
            BindingOperations.ClearBinding(_ValueComboBox, System.Windows.Controls.ComboBox.TextProperty);
        }

        protected override Control GetTextControl() => _ValueComboBox;

        /// <summary>
        /// Returns null when no ValueConverter is set, so the suggestions then reach the list
        /// unconverted; otherwise the same converter is wrapped in a list converter for the
        /// suggestion list.
        /// </summary>
        public IValueConverter? ConverterForComboBoxSelectedBinding() => ValueConverter is null
                                                                       ? null
                                                                       : new ObjectListToComboBoxStringListValueConverter(ValueConverter);
    }
}
