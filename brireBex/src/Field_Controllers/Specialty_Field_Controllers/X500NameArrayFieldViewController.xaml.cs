/*
 * Shows a preference field's array value as editable text, converting in both directions through a
 * converter built from the field's prototype.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using brireBex.Model;
using brireBex.View_Controllers.Value_Converters;

namespace brireBex.Field_Controllers.Specialty_Field_Controllers
{
    /// <summary>
    /// Interaction logic for X500NameArrayFieldViewController.xaml
    /// </summary>
    public partial class X500NameArrayFieldViewController : TextFieldBasedFieldViewController
    {
        ArrayToX500NameStringValueConverter valueConverter;

        public X500NameArrayFieldViewController(PreferenceKey field) : base(field)
        {
            InitializeComponent();
            // The converter must exist before the binding below, which captures it.
            valueConverter = new ArrayToX500NameStringValueConverter(field.Prototype);
            // Two-way with a PropertyChanged trigger sends every keystroke back through the
            // converter into Field.Value.
            Binding binding = new Binding { Path = new PropertyPath("Field.Value"), Converter = valueConverter, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            _ValueTextBox.SetBinding(TextBox.TextProperty, binding);
        }

        protected override bool ShouldBindingModeChangeOnFocus()
        {
            // Unconditional, so every instance of this controller answers yes.
            return true;
        }
    }
}
