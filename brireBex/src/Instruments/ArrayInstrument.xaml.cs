using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevKit;
using brireBex.Helpers;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.Properties;
using brireBex.View_Controllers.Data_Grid_Columns;
using brireBex.View_Controllers.Value_Converters;

namespace brireBex.Instruments;

public partial class ArrayInstrument : Instrument
{
	private int underlyingSubkeyPrototypeIndex;

	/// <summary>
	/// Registered as a dependency property so it can be the target of the converter binding and the
	/// source of the grid binding.
	/// </summary>
	public static DependencyProperty SubSectionProperty = DependencyProperty.Register("SubSection", typeof(BindingListSubSection<PreferenceKey>), typeof(ArrayInstrument));

	// MARK: - State
	private PFMKeyPrototype UnderlyingSubkeyPrototype;

	public BindingListSubSection<PreferenceKey> SubSection
	{
		get { return (BindingListSubSection<PreferenceKey>) GetValue(SubSectionProperty); }
		set { SetValue(SubSectionProperty, value); }
	}

	public int UnderlyingSubkeyPrototypeIndex
	{
		get => underlyingSubkeyPrototypeIndex;
		set
		{
			underlyingSubkeyPrototypeIndex = value;
			// Changing the index rebuilds the prototype and its bindings at once.
			ResetUnderlyingSubkeyPrototype();
		}
	}

	// MARK: - Lifecycle
	public ArrayInstrument()
	{
		InitializeComponent();
		CommandBindings.Add(new CommandBinding(GlobalCommands.EditNextRow, EditNextRowCommandExecute));
        DataContextChanged += ArrayInstrument_DataContextChanged;
        _ArrayTableView.CommandBindings.Add(new CommandBinding(GlobalCommands.Duplicate, DuplicateButtonClicked));
	}

	// MARK: - Events
	private void ArrayInstrument_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		// This has to run before UnderlyingSubkeyPrototype is read, because it depends on the new
		// DataContext.
		ResetUnderlyingSubkeyPrototype();

		if (DataContext is not PreferenceKey preferenceKey || UnderlyingSubkeyPrototype is not { } subKeyPrototype)
		{
			return;
		}

        // Columns are cleared only after a prototype is known. On the early return above, the
        // previous columns stay in place.
        _ArrayTableView.Columns.Clear();

		if (subKeyPrototype.RepresentsConventionalDictionary)
		{
			// Configure _ArrayTableView.Columns to match the underlying dictionary
			if (subKeyPrototype.Subkeys != null)
			{
				var bindingNames = GetFlatPrototypeMap(subKeyPrototype, "Value");

                // Prototypes without a SortingIndex sort after all indexed ones.
                foreach (var columnPrototype in bindingNames.Keys.OrderBy(keyPrototype => keyPrototype.SortingIndex ?? int.MaxValue).ToList())
                {
                    AddTableColumn(columnPrototype, bindingNames[columnPrototype]);
                }
			}
		}
		else
		{
			// Single column for simple values
			AddTableColumn(subKeyPrototype);
			// A single column for plain values needs no header.
			_ArrayTableView.HeadersVisibility = DataGridHeadersVisibility.None;
			// Without row headers a row can only be selected through its cell.
			_ArrayTableView.SelectionUnit = DataGridSelectionUnit.FullRow;
		}

		if (preferenceKey.Value is BindingList<PreferenceKey> subKeyList)
        {
            foreach (var curSubKey in subKeyList)
            {
                // Only rows built from the current row prototype get their missing values filled
                // in.
                if (curSubKey.Prototype == subKeyPrototype)
                {
                    FillInForNilNonRepresentableValues(curSubKey);
                }
            }
        }
	}

	private void ResetUnderlyingSubkeyPrototype()
	{
        // With no subkeys there is nothing to build rows from, so the control shows no prototype.
        if (DataContext is not PreferenceKey preferenceKey || preferenceKey.Prototype.Subkeys is not { Count: > 0 } subkeys)
        {
            UnderlyingSubkeyPrototype = null;
            return;
        }

        // A single subkey means the list items are plain values, so the grid binds straight to
        // Value.
        if (subkeys.Count == 1)
        {
            // Simple array of strings, numbers, etc
            UnderlyingSubkeyPrototype = subkeys.First();
            BindingOperations.ClearBinding(_ArrayTableView, ItemsControl.ItemsSourceProperty);
            var binding = new Binding
            {
                Path = new PropertyPath(PreferenceKey.ValueProperty),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(_ArrayTableView, ItemsControl.ItemsSourceProperty, binding);
        }
        else if (subkeys.Count > underlyingSubkeyPrototypeIndex && subkeys[underlyingSubkeyPrototypeIndex] is { } indexcedSubkey)
        {
            // Array of dictionaries. We have to use sub-sections.
            UnderlyingSubkeyPrototype = indexcedSubkey;
			// The old binding is cleared first so that only the new converter drives SubSection.
			BindingOperations.ClearBinding(this, SubSectionProperty);
			// The converter turns Value into a subsection limited to the indexed prototype. The
			// grid then binds to SubSection on this control rather than to Value.
			var indexedValueConverter = new BindingListToSubSectionValueConverter(indexcedSubkey);
			var indexedValueBinding = new Binding
			{
				Converter = indexedValueConverter,
				Path = new PropertyPath(PreferenceKey.ValueProperty),
				Mode = BindingMode.OneWay
			};
			BindingOperations.SetBinding(this, SubSectionProperty, indexedValueBinding);

            BindingOperations.ClearBinding(_ArrayTableView, ItemsControl.ItemsSourceProperty);
            var binding = new Binding
            {
                Source = this,
                Path = new PropertyPath(SubSectionProperty),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(_ArrayTableView, ItemsControl.ItemsSourceProperty, binding);
        }
        else
        {
            UnderlyingSubkeyPrototype = null;
		}
	}

	private void EditNextRowCommandExecute(object sender, ExecutedRoutedEventArgs e)
	{
		if (e.OriginalSource is not DataGrid dataGrid)
		{
			return;
		}

		// Commit any pending edits before moving to the next row
		dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
		dataGrid.CommitEdit(DataGridEditingUnit.Row, true);

		int currentIndex;
		if (dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.CurrentCell.Item as PreferenceKey) is DataGridRow thisRow)
		{
			currentIndex = thisRow.GetIndex();
		}
		else if (dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.CurrentCell.Item as PreferenceKey) is DataGridCell dataGridCell)
		{
			currentIndex = DataGridRow.GetRowContainingElement(dataGridCell).GetIndex();
		}
		else
		{
			return;
		}

		var nextIndex = currentIndex + 1;

		// On the last row, moving down adds a row first.
		if (nextIndex == dataGrid.Items.Count)
		{
			var itemCount = dataGrid.Items.Count;
			AddRowToField(sender, e);

			// If there are no/empty choices, the add button will not do anything
			if (itemCount + 1 != dataGrid.Items.Count)
			{
				return;
			}
		}

		// Now we have index, but it could be the last index after the add button being pressed
		if (nextIndex >= dataGrid.Items.Count)
		{
			return;
		}

		// Ready to move to next index and edit it
		var rowToEdit = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(nextIndex);

		// if row hasn't been rendered, scroll to it
		if (rowToEdit == null)
		{
			// The item exists but the row has not been rendered yet
			// We need to scroll to it so it gets virtualised and rendered
			dataGrid.ScrollIntoView(dataGrid.Items[nextIndex]);
			rowToEdit = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(nextIndex);

			if (rowToEdit == null)
			{
				return;
			}
		}

		// The same column is kept, so editing continues down one column.
		var newCellInfo = new DataGridCellInfo(dataGrid.Items[nextIndex], dataGrid.CurrentColumn);

		if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
		{
			dataGrid.SelectedItem = rowToEdit.Item;
			dataGrid.CurrentItem = rowToEdit.Item;
		}

        else if (dataGrid.SelectionUnit == DataGridSelectionUnit.Cell)
        {
            dataGrid.SelectedCells.Clear();
            dataGrid.SelectedCells.Add(newCellInfo);
            dataGrid.CurrentCell = newCellInfo;
        }

        else
        {
            return;
        }

		dataGrid.BeginEdit();
	}

	private void AddButtonClicked(object sender, RoutedEventArgs e)
	{
		AddRowToField(sender, e);
	}

	/// <summary>
	/// Removes the selected row from the Array Instrument's associated data list
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
	private void RemoveButtonClicked(object sender, RoutedEventArgs e)
	{
		if (_ArrayTableView.SelectedItems == null || _ArrayTableView.SelectedItems.Count <= 0)
		{
			return;
		}

		// Check for empty value
		if (DataContext is not PreferenceKey { Value: BindingList<PreferenceKey> valueArray })
		{
			return;
		}

		// Remove the selected items

		var selectedItems = new List<PreferenceKey>();

		// Selected items are copied first, because removing items changes SelectedItems while it
		// is being enumerated.
		foreach (PreferenceKey preferenceKey in _ArrayTableView.SelectedItems)
		{
			selectedItems.Add(preferenceKey);
		}

		foreach (var preferenceKey in selectedItems)
		{
			valueArray.Remove(preferenceKey);
		}

		// An emptied list is stored as null rather than as an empty list.
		if (valueArray.Count() == 0)
		{
			((PreferenceKey)DataContext).Value = null;
		}
	}

    /// <summary>
    /// Duplicates the selected row from the Array Instrument's associated data list
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void DuplicateButtonClicked(object sender, RoutedEventArgs e)
    {
        if (_ArrayTableView.SelectedItems is not { Count: > 0 })
        {
            return;
        }

        // Check for empty value
        if (DataContext is not PreferenceKey { Value: BindingList<PreferenceKey> valueArray })
        {
            return;
        }

        // Get all the selected items in list order and append their duplicates
        foreach (var preferenceKey in _ArrayTableView.SelectedItems.OfType<PreferenceKey>().ToList().OrderBy(preferenceKeyToOrder => valueArray.IndexOf(preferenceKeyToOrder)))
		{
			// Items whose Duplicate returns null are skipped.
			if (preferenceKey.Duplicate() is { } duplicate)
			{
				valueArray.Add(duplicate);
            }
        }
    }

	// MARK: - Helpers

	private void AddTableColumn(PFMKeyPrototype columnPrototype, string bindingName = null)
	{
		var newColumn = new DataGridInstrumentColumn
		{
			Prototype = columnPrototype,
			BindingName = bindingName
		};

		newColumn.Header = columnPrototype.Title;
		newColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
		_ArrayTableView.Columns.Add(newColumn);
	}

	// Adds a new row, asking the user for a value first when the single column is an app, plist or data column
	public void AddRowToField(object sender, RoutedEventArgs e)
	{
		// Check for empty value
		if (DataContext is not PreferenceKey preferenceKey || UnderlyingSubkeyPrototype is not { } subkeyPrototype)
        {
            return;
        }

        // Check which type the data column represents
        object value = null;
		// The picker dialogs appear only when there is exactly one column. Multi-column rows are
		// added with empty values.
		if (_ArrayTableView.Columns.Count == 1 && _ArrayTableView.Columns.FirstOrDefault() is DataGridInstrumentColumn { InstrumentType: InstrumentFactory.Types.AppSelector} appSelectorColumn)
		{
			// If the array is an array of strings and the column represents apps list
			if (AppSelectorInstrument.ShowAppSelectorSheet(Window.GetWindow(this)) is not { } appInfo)
			{
				// No app was chosen
				return;
			}

            value = appInfo.BundleId;
        }
        else if (_ArrayTableView.Columns.Count == 1 && _ArrayTableView.Columns.FirstOrDefault() is DataGridInstrumentColumn { InstrumentType: InstrumentFactory.Types.CustomPlist})
        {
            // If the column represents custom plist files
            try
            {
                if (CustomPlistInstrument.ShowPlistLoadDialog(subkeyPrototype) is not { } newFileName)
                {
                    // No file was chosen
                    return;
                }

                value = newFileName;
            }
            catch (CustomPlistInstrument.CustomPlistInstrumentException exception)
            {
                // If loading fails, an alert is shown and no row is added.
                DevKit.Alert.Box.Error(exception.Message, WindowsStrings.SaveFailedBadName_Error_Title);
                return;
            }
		}
		else if (_ArrayTableView.Columns.Count == 1 && _ArrayTableView.Columns.FirstOrDefault() is DataGridInstrumentColumn { InstrumentType: InstrumentFactory.Types.Data } dataColumn)
        {
            if (DataInstrument.ShowFileLoadDialog(dataColumn.Prototype) is not { } newValue)
            {
				// No file was chosen
				return;
            }

            value = newValue;
		}

		// Add the new value
		if (preferenceKey.Value is not BindingList<PreferenceKey> preferenceKeyValues)
        {
            if (preferenceKey.Value == null)
            {
                preferenceKeyValues = new BindingList<PreferenceKey>();
                preferenceKey.Value = preferenceKeyValues;
            }
            else
            {
                var unexpectedTypeException = new Exception("Preference key value is unexpected type in ArrayInstrument.AddRowToField");
                var unexpectedTypePayload = new Dictionary<string, string>();

                var unexpectedTypeName = preferenceKey.Value.GetType().ToString();
                unexpectedTypePayload["unexpectedType"] = unexpectedTypeName;

                // The domain string is sent only for domains in the non-identifiable list. All
                // others are reported with a placeholder.
                if (AnalyticsHelper.Shared.nonIdentifiablePayloadDomains.Value.Contains(preferenceKey.Payload.DomainPrototype.DomainString))
                {
                    unexpectedTypePayload["domain"] = preferenceKey.Payload.DomainPrototype.DomainString;
                }
                else
                {
                    unexpectedTypePayload["domain"] = "[Custom dommain]";
                }

                AnalyticsHelper.Shared.TrackHandledError(unexpectedTypeException, unexpectedTypePayload);
                return;
            }
		}

		PreferenceKey chosenKey;
		// The constructor without a value is used whenever no picker supplied one.
		if (value == null)
            chosenKey = new PreferenceKey(UnderlyingSubkeyPrototype, preferenceKey, null);
        else
            chosenKey = new PreferenceKey(UnderlyingSubkeyPrototype, value, preferenceKey, null);

        // Note: PreferenceKeys we create do not set up key conditionals in the payload on their own, so do it here.
        chosenKey.Payload.SetUpKeyConditionals([chosenKey]);

		// A dictionary row gets one child key per subkey, keyed by prototype name. Two subkeys
		// with the same name would make Add throw.
		if (UnderlyingSubkeyPrototype.RepresentsConventionalDictionary)
        {
            var dictionaryValue = new Dictionary<string, object>();

            if (UnderlyingSubkeyPrototype.Subkeys is { } dictionaryKeys)
            {
                foreach (var dictionaryKey in dictionaryKeys)
                {
                    var dictionaryKeyPreferenceKey = new PreferenceKey(dictionaryKey, chosenKey, null);
                    dictionaryValue.Add(dictionaryKeyPreferenceKey.Prototype.Name, dictionaryKeyPreferenceKey);
                }
            }
            chosenKey.Value = dictionaryValue;
        }

        // Defaults are filled in before the row is added, so the new row never appears with null
        // booleans.
        FillInForNilNonRepresentableValues(chosenKey);
		preferenceKeyValues.Add(chosenKey);
	}

	private void _ArrayTableView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (e.ClickCount == 2)
		{
            // Marked handled so the double click is not processed further by the grid.
            e.Handled = true;
			// There was a double click, so add a new row of empty data
			AddRowToField(sender, e);
		}
	}

    // Fills in default values for null boolean keys and required string arrays, recursing into dictionary values.
    public static void FillInForNilNonRepresentableValues(PreferenceKey field)
    {
        switch (InstrumentFactory.GetInstrumentTypeForKeyPrototype(field.Prototype, true))
        {
            case InstrumentFactory.Types.Boolean:
                // A boolean instrument can represent either a boolean or an integer kind; the default must match the kind.
                if(field.Value == null)
                {
                    // Only boolean and integer kinds get a default here. The prototype default is
                    // used only when its runtime type matches the kind; otherwise false or 0 is
                    // used.
                    if(field.Prototype.Kind == PFMKeyPrototype.Kinds.boolean)
                        if(field.Prototype.DefaultValue is bool)
                            field.Value = bool.Parse(field.Prototype.DefaultValue.ToString());
                        else
                            field.Value = false;
                    else if(field.Prototype.Kind == PFMKeyPrototype.Kinds.integer)
                        if(field.Prototype.DefaultValue is long)
                            field.Value = long.Parse(field.Prototype.DefaultValue.ToString());
                        else
                            field.Value = 0L;
                }
                break;

            case InstrumentFactory.Types.String:
                // Only required string arrays with a null value change. Optional ones stay null.
                if(field.Prototype.Kind == PFMKeyPrototype.Kinds.array && field.Value == null && field.Required)
                    //Nil value "Required" string arrays have to be set to empty collections.
                    field.Value = new BindingList<PreferenceKey>();
                break;

            default:
                break;
        }

        //If there are subfields, the code needs to recurse to children as well:
        if(field.Prototype.Kind == PFMKeyPrototype.Kinds.dictionary)
            if(field.Value is Dictionary<string, object> existingValues)
                foreach(var value in existingValues.Values.OfType<PreferenceKey>())
                    FillInForNilNonRepresentableValues(value);
    }

    private void _ArrayTableView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return)
        {
            return; // We only care about the enter key
        }

        // The content's Parent is taken as the DataGridCell that hosts it. It is null when there
        // is no current column or content.
        var cell = _ArrayTableView.CurrentCell.Column?.GetCellContent(_ArrayTableView.CurrentCell.Item)?.Parent as DataGridCell;

        if (cell != null && cell.IsEditing == true)
        {
            // The Datagrid cell is already in edit mode.
            // So we don't have to do anything.
            return;
        }

        // Handling Return stops the grid from moving to the next row, so Return starts an edit
        // instead.
        _ArrayTableView.BeginEdit();
        e.Handled = true;
    }

    private void _ArrayTableView_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (e == null)
        {
            return;
        }

        var text = e.Text;

        // Only the first character is checked. Control characters such as backspace do not start
        // an edit.
        if (string.IsNullOrEmpty(text) || char.IsControl(text, 0) == true)
        {
            // The character is not valid for an edit
            return;
        }

        var cell = _ArrayTableView.CurrentCell.Column?.GetCellContent(_ArrayTableView.CurrentCell.Item)?.Parent as DataGridCell;

        if (cell != null && cell.IsEditing == true)
        {
            // The Datagrid cell is already in edit mode.
            // So we don't have to do anything.
            return;
        }

        // The event is marked handled, so the character that starts the edit is not passed on to
        // the grid.
        _ArrayTableView.BeginEdit(e);
        e.Handled = true;
    }

    /// <summary>Maps each leaf prototype below currentPrototype to its binding path, for use as bindings inside the Array table view
    /// </summary>
    /// <param name="currentPrototype">Initial prototype as the root from where the bindings are generated</param>
    /// <param name="bindingNameSeparator">Path segment inserted between a dictionary name and its subkeys [Such as "Value"]</param>
    /// <param name="recursingLevel">Is for recursion, leave it blank while passing values from other methods</param>
    private static Dictionary<PFMKeyPrototype, string> GetFlatPrototypeMap(PFMKeyPrototype currentPrototype, string bindingNameSeparator = null, int recursingLevel = 0)
    {
        // Keys are prototype instances. If the same prototype is reached twice, the later path
        // overwrites the earlier one.
        Dictionary<PFMKeyPrototype, string> returnMap = [];

        // A non-dictionary prototype is a leaf and maps to its own name. The root dictionary gets
        // an empty prefix, so its direct leaves bind by name alone.
        if (currentPrototype.RepresentsConventionalDictionary is false)
		{
            if (currentPrototype.Name is not { } currentName)
            {
                return returnMap;
            }

            returnMap[currentPrototype] = currentName;
			return returnMap;
		}

        if (currentPrototype.Subkeys is not { } subkeys)
        {
            return returnMap;
        }

        string bindingNamePrefix;
		if (recursingLevel == 0)
		{
			bindingNamePrefix = string.Empty;
		}
		else
		{
			// A nested dictionary without a name drops its whole subtree from the map, because no
			// path could be built for it.
			if (currentPrototype.Name is not { } currentName)
			{
				return returnMap;
			}

			if (bindingNameSeparator is { } nonNullSeparator)
			{
				bindingNamePrefix = currentName + "." + nonNullSeparator + ".";
			}
			else
			{
				bindingNamePrefix = currentName + ".";
			}
		}

		foreach (var subKeyPrototype in subkeys)
		{
			var subMap = GetFlatPrototypeMap(subKeyPrototype, bindingNameSeparator, recursingLevel + 1);

            foreach (var subEntry in subMap)
            {
                // Each leaf is mapped to its path below the root. For example, a root dictionary
                // with leaf "A" and a nested dictionary "B" holding leaf "C", using the separator
                // "Value", gives A → "A" and C → "B.Value.C".
                returnMap[subEntry.Key] = bindingNamePrefix + subEntry.Value;
			}
		}

		return returnMap;
	}
}
