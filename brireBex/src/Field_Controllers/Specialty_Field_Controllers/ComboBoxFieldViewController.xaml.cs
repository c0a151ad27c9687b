/*
 * Binds a WPF ComboBox to a preference key, taking the item list from the key's prototype
 * RangeList and the selection from the key's Value. Static helpers pick converters by the
 * prototype's Kind. String kinds use string item converters, integer and real kinds use number
 * converters, and any other kind gets null converters. The selected-value converter is built first
 * and handed to the list converter. The constructor applies these bindings to its own combo box,
 * and each selection change triggers ValidateAndNotifyOfChange.
 */
using brireBex.Model;
using brireBex.Prototype;
using brireBex.View_Controllers.Value_Converters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace brireBex.Field_Controllers.Specialty_Field_Controllers
{
    /// <summary>
    /// Interaction logic for ComboBoxFieldViewController.xaml
    /// </summary>
    public partial class ComboBoxFieldViewController : FieldViewController
    {
        public ComboBoxFieldViewController(PreferenceKey field) : base(field)
        {
            InitializeComponent();
            // Binding runs after InitializeComponent because _ValueComboBox is only assigned once
            // the XAML has loaded. A key with no RangeList leaves the box unbound.
            ComboBoxFieldViewController.BindComboBox(Field, _ValueComboBox);
        }

        private void ValueComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ValidateAndNotifyOfChange();
        }

        private BindingExpressionBase bindingExpressionBase { get; set; }

        #region Class Methods / Static Methods

        /// <summary>
        /// Both paths are relative to the data context and go through its Field property. The list
        /// binding is OneWay because RangeList is prototype data. The selection binding keeps
        /// SelectedItem's default two-way mode, so a chosen item flows back into Field.Value. Item1
        /// is the list binding and Item2 is the selection binding.
        /// </summary>
        public static Tuple<Binding, Binding> BindingsForComboBox(PFMKeyPrototype fieldPrototype, bool insertsNullPlaceholder)
        {
            Binding comboBoxStaticContentBinding = new Binding { Path = new PropertyPath("Field.Prototype.RangeList"), Mode = BindingMode.OneWay };
            Binding comboBoxSelectedContentBinding = new Binding { Path = new PropertyPath("Field.Value") };

            comboBoxSelectedContentBinding.Converter = ConverterForComboBoxSelectedBinding(fieldPrototype);
            // The content converter takes the selected converter as an argument, so it has to be
            // created second.
            comboBoxStaticContentBinding.Converter = ConverterForComboBoxContentBinding(fieldPrototype, insertsNullPlaceholder, comboBoxSelectedContentBinding.Converter);

            return new Tuple<Binding, Binding>(comboBoxStaticContentBinding, comboBoxSelectedContentBinding);
        }

        /// <summary>
        /// Builds the same converter pair but returns it as (list, value). The list gains a null
        /// entry when the prototype is not Required. Kinds other than string, integer and real give
        /// two nulls.
        /// </summary>
        public static Tuple<IValueConverter, IValueConverter> ConvertersForComboBoxBinding(PFMKeyPrototype fieldPrototype, bool requiredProperty)
        {
            IValueConverter valueConverter = null;
            IValueConverter staticContentConverter = null;

            bool nullable = false;
            if (fieldPrototype.Required == false)
            {
                nullable = true;
            }

            if (fieldPrototype.Kind == PFMKeyPrototype.Kinds.@string)
            {
                valueConverter = new StringToComboBoxStringItemValueConverter(fieldPrototype.PrettyRangeList);
                staticContentConverter = new RangeListToComboBoxStringItemListValueConverter(valueConverter, nullable);
            }
            else if (fieldPrototype.Kind == PFMKeyPrototype.Kinds.integer || fieldPrototype.Kind == PFMKeyPrototype.Kinds.real)
            {
                valueConverter = new NumberToComboBoxStringItemConverter(fieldPrototype.PrettyRangeList, fieldPrototype.Kind == PFMKeyPrototype.Kinds.real);
                staticContentConverter = new RangeListToComboBoxStringItemListValueConverter(valueConverter, nullable);
            }
            return new Tuple<IValueConverter, IValueConverter>(staticContentConverter, valueConverter);
        }

        // static content binding

        public static IValueConverter ConverterForComboBoxContentBinding(PFMKeyPrototype fieldPrototype, bool insertsNullPlaceholder, IValueConverter converterSelected)
        {
            // Both supported kinds get the same list converter. The kind check only decides
            // whether one is returned at all, and any other kind gets null.
            if (fieldPrototype.Kind == PFMKeyPrototype.Kinds.@string)
            {
                return new RangeListToComboBoxStringItemListValueConverter(converterSelected, insertsNullPlaceholder);
            }
            else if (fieldPrototype.Kind == PFMKeyPrototype.Kinds.integer || fieldPrototype.Kind == PFMKeyPrototype.Kinds.real)
            {
                return new RangeListToComboBoxStringItemListValueConverter(converterSelected, insertsNullPlaceholder);
            }
            return null;
        }

        // selected binding

        public static IValueConverter ConverterForComboBoxSelectedBinding(PFMKeyPrototype fieldPrototype)
        {
            if (fieldPrototype.Kind == PFMKeyPrototype.Kinds.@string)
            {
                return new StringToComboBoxStringItemValueConverter(fieldPrototype.PrettyRangeList);
            }
            else if (fieldPrototype.Kind == PFMKeyPrototype.Kinds.integer || fieldPrototype.Kind == PFMKeyPrototype.Kinds.real)
            {
                // True lets the number converter accept non-integer entries, so real kinds pass
                // true and integer kinds pass false.
                bool allowRealValueEntry = (fieldPrototype.Kind == PFMKeyPrototype.Kinds.real);
                return new NumberToComboBoxStringItemConverter(fieldPrototype.PrettyRangeList, allowRealValueEntry);
            }
            return null;
        }

        public static void BindComboBox(PreferenceKey preferenceKey, ComboBox comboBox)
        {
            // Without a RangeList there is nothing to list, so the box stays unbound and has no
            // display path.
            if (preferenceKey.Prototype.RangeList == null)
            {
                return;
            }

            comboBox.DisplayMemberPath = "StringValue";

            // Optional keys, where Required is false, get a null placeholder inserted at the top
            // of the list.
            var bindings = BindingsForComboBox(preferenceKey.Prototype, !preferenceKey.Required);

            comboBox.SetBinding(ComboBox.ItemsSourceProperty, bindings.Item1);
            comboBox.SetBinding(ComboBox.SelectedItemProperty, bindings.Item2);
            return;
        }

        public static void RebindComboBox()
        {
            return;
        }


        #endregion
    }
}
