/*
 * Presents a key's RangeList as a combo box whose selection is bound two-way to the
 * PreferenceKey's Value. When the DataContext becomes a PreferenceKey, it picks a converter by the
 * prototype's Kind, wraps it to build the item list, and rebinds ItemsSource and SelectedItem.
 * Each item shows its StringValue.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;
using brireBex.Model;
using brireBex.View_Controllers.Value_Converters;

namespace brireBex.Instruments
{
    /// <summary>
    /// Interaction logic for PopUpButtonInstrument.xaml
    /// </summary>
    public partial class PopUpButtonInstrument : Instrument
    {
        public PopUpButtonInstrument()
        {
            InitializeComponent();
			DataContextChanged += PopUpButtonInstrument_DataContextChanged;
        }

		/// <summary>
		/// Integer, real and boolean kinds get a sub-converter; every other kind passes null
		/// alongside the prototype's PrettyRangeList.
		/// </summary>
		public static IValueConverter ConverterForPopUpButtonSelectedBinding(Prototype.PFMKeyPrototype fieldPrototype)
		{
			IValueConverter subConverter;

			switch (fieldPrototype.Kind)
			{
				case Prototype.PFMKeyPrototype.Kinds.integer:
					subConverter = new IntegerToStringConverter();
					break;

				case Prototype.PFMKeyPrototype.Kinds.real:
					subConverter = new RealToStringConverter();
					break;

				case Prototype.PFMKeyPrototype.Kinds.boolean:
					subConverter = new BooleanToStringConverter();
					break;

				default:
					subConverter = null;
					break;
			}

			return new RangeItemToComboBoxItemConverter(fieldPrototype.PrettyRangeList, subConverter);
		}

		private void PopUpButtonInstrument_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Contexts that are not a key return early and leave the existing bindings in place.
			if (e.NewValue is not PreferenceKey preferenceKey)
                return;

            var tableCellMode = TableCellMode;
            var isRequired = preferenceKey.Required;

            var converter = ConverterForPopUpButtonSelectedBinding(preferenceKey.Prototype);

            // The flag is false only when the control sits in a table cell and the key is
            // required; an optional key in a table cell gets true.
            var comboContentConverter = new RangeListToComboBoxStringItemListValueConverter(converter, !tableCellMode || !isRequired);
            
            // Clear old bindings
            BindingOperations.ClearBinding(_ValueComboBox, ComboBox.ItemsSourceProperty);
            BindingOperations.ClearBinding(_ValueComboBox, Selector.SelectedItemProperty);
            
            BindPopupButtonToDataContextWithValueConverters(converter, comboContentConverter);
		}

        public void BindPopupButtonToDataContextWithValueConverters(IValueConverter selectedConverter, IValueConverter contentConverter)
        {
            // Clear old bindings
            BindingOperations.ClearBinding(_ValueComboBox, ComboBox.ItemsSourceProperty);
            BindingOperations.ClearBinding(_ValueComboBox, Selector.SelectedItemProperty);

            // Neither binding sets a Source, so both resolve against the DataContext; the list
            // reads Prototype.RangeList one way, and each selection change writes straight back to
            // Value through selectedConverter.
            var itemsSourceBinding = new Binding(){ Converter = contentConverter, Mode = BindingMode.OneWay, Path = new PropertyPath("Prototype.RangeList")};
            var selectedItemBinding = new Binding(){ Converter = selectedConverter, Mode = BindingMode.TwoWay, Path = new PropertyPath(PreferenceKey.ValueProperty), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged};

            _ValueComboBox.DisplayMemberPath = "StringValue";
            _ValueComboBox.SetBinding(ComboBox.ItemsSourceProperty, itemsSourceBinding);
            _ValueComboBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
        }
    }
}
