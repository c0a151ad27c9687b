/*
 * Shows an array-valued preference key as an editable DataGrid, with one row per element
 * PreferenceKey held in a BindingList assigned to Field.Value. The constructor takes the element
 * prototype from the field's first subkey and builds the columns: one per dictionary subkey,
 * ordered by SortingIndex, when elements are dictionaries, or a single headerless column
 * otherwise. The Add button, a double click and the EditNextRow command past the last row all add
 * rows through AddRowToField, which also hooks ListChanged so that additions and edits trigger
 * validation. Boolean-presented values left null are filled with defaults when a row is created,
 * and once when a data context change finds a loaded list.
 */
using NORSANEX.Manifests;
using brireBex.Field_Controllers.Specialty_Field_Controllers;
using brireBex.Helpers;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.View_Controllers.Field_Controllers.Control_Parts;
using brireBex.View_Controllers.Value_Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace brireBex.Field_Controllers
{
    public partial class ArrayFieldViewController : FieldViewController
    {
        /// <summary>
        /// The PFMKeyPrototype that describes each element of the represented (UTI) array.
        /// </summary>
        private PFMKeyPrototype UnderlyingSubkeyPrototype;
        /// <summary>
        /// Set in the constructor. When true, each row's Value is a Dictionary&lt;string,
        /// PreferenceKey&gt; keyed by subkey name, and each column binds into that dictionary.
        /// </summary>
        private bool ArrayRepresentsDictionaries;
        /// <summary>
        /// Becomes true in AddTableColumn when a checkbox column is built. It gates the one-time
        /// fill in ArrayFieldViewController_DataContextChanged.
        /// </summary>
        private bool ArrayContainsBooleanPresentation;
        /// <summary>
        /// Makes that fill run only for the first loaded list, not on every later data context
        /// change.
        /// </summary>
        private bool LoadedModelFilledIn = false;

        public ArrayFieldViewController(PreferenceKey field) : base(field)
        {
            InitializeComponent();
            CommandBindings.Add(new CommandBinding(GlobalCommands.EditNextRow, EditNextRowCommandExecute));

            // Extract the element of the underlying UTI array
            var underlyingPrototype = field.Prototype.Subkeys?.FirstOrDefault();
            // With no element prototype the grid gets no columns and UnderlyingSubkeyPrototype
            // stays null, which AddRowToField reads with ?. in its bundle-id check.
            if (underlyingPrototype == null)
                return;
            UnderlyingSubkeyPrototype = underlyingPrototype;
            ArrayRepresentsDictionaries = underlyingPrototype.Kind == PFMKeyPrototype.Kinds.dictionary;

            // Add the necessary properties to the DataGrid
            _ArrayTableView.AutoGenerateColumns = false;
            _ArrayTableView.IsReadOnly = false;

            // Add UI
            if (ArrayRepresentsDictionaries)
            {
                // create a table of entries from the dictionary
                var sortedSubkeys = UnderlyingSubkeyPrototype.Subkeys?.OrderBy(keyPrototype => keyPrototype.SortingIndex ?? int.MaxValue).ToList();
                // The sort above places subkeys that lack a SortingIndex at int.MaxValue, after
                // every indexed one; OrderBy is stable, so ties keep their declared order. A null
                // Subkeys leaves the table without columns.
                if(sortedSubkeys != null)
                    foreach (var subkey in sortedSubkeys)
                        AddTableColumn(subkey);
            }
            else
            {
                // A plain array holds one value per row, so the single column binds straight to
                // each row key's Value and headers are hidden.
                AddTableColumn(UnderlyingSubkeyPrototype);
                _ArrayTableView.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.None;
            }
            
            // Since we can't fill in the null bools for the bool presentation type keys until the binding list has been created and 
            // we need to refresh the UI to show the change we have to do it once in the DataContextChanged event
            DataContextChanged += ArrayFieldViewController_DataContextChanged;
        }

        /// <summary>
        /// Fills null booleans only once Field.Value exists as a BindingList; until then it waits
        /// for a later data context change.
        /// </summary>
        private void ArrayFieldViewController_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ArrayContainsBooleanPresentation && !LoadedModelFilledIn)
            {
                if(Field.Value is BindingList<PreferenceKey> loadedArray)
                {
                    // Fill in the null values for the bool presentation subkeys
                    foreach (var subkey in loadedArray)
                    {
                        FillInForNullBooleanValues(subkey);
                    }
                    LoadedModelFilledIn = true;
                }
            }
        }

        private void EditNextRowCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Acts only when the command came from a DataGrid.
            if (!(e.OriginalSource is DataGrid dataGrid))
                return;

            // The cell edit and then the row edit are committed, so the typed value reaches the
            // bound PreferenceKey before moving to the next row.
            dataGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true);
            dataGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);

            // Get the current selected row's index
            int currentRowIndex;
            // The current cell's item is looked up first as a row container and then as a cell. If
            // neither resolves, for example when there is no current cell, the command does
            // nothing.
            if (dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.CurrentCell.Item as PreferenceKey) is DataGridRow currentRow)
                currentRowIndex = currentRow.GetIndex();
            else if (dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.CurrentCell.Item as PreferenceKey) is DataGridCell currentCell)
                currentRowIndex = DataGridRow.GetRowContainingElement(currentCell).GetIndex();
            else
                return;

            // Get the index of the next row
            int nextRowIndex = currentRowIndex + 1;

            // Add a new row if we're at the end
            if (nextRowIndex == dataGrid.Items.Count)
            {
                // Example: with 3 rows and the cursor on index 2, nextRowIndex is 3, which equals
                // Count, so a row is added. If Count did not become 4, for instance because the
                // user cancelled the app selector, nothing more happens.
                var itemCount = dataGrid.Items.Count;
                AddRowToField(sender, e);
                if (itemCount + 1 != dataGrid.Items.Count)
                    return;
            }

            if (nextRowIndex >= dataGrid.Items.Count) // this second check is in case it's the first and only row we added
                return;

            // Get the next row by index
            var nextRow = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(nextRowIndex);
            // With row virtualization, an off-screen row has no container yet; scrolling it into
            // view generates one before the second lookup.
            if(nextRow == null)
            {
                dataGrid.ScrollIntoView(dataGrid.Items[nextRowIndex]);
                nextRow = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(nextRowIndex);
                if (nextRow == null) // It still didn't work.
                    return;
            }

            // Edit the current cell of the next row
            var cellInfo = new DataGridCellInfo(dataGrid.Items[nextRowIndex], dataGrid.CurrentColumn);
            // Selection moves to the same column in the next row, in the way the grid's
            // SelectionUnit expects. Any other unit stops here without starting an edit.
            if (dataGrid.SelectionUnit == DataGridSelectionUnit.Cell)
            {
                dataGrid.SelectedCells.Clear();
                dataGrid.SelectedCells.Add(cellInfo);
                dataGrid.CurrentCell = cellInfo;
            }
            else if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                dataGrid.SelectedItem = nextRow.Item;
                dataGrid.CurrentItem = nextRow.Item;
            }
            else
                return;

            // BeginEdit acts on the current cell just set, so it has to come after the selection
            // update.
            dataGrid.BeginEdit();
        }

        private void AddButtonClicked(object sender, RoutedEventArgs e)
        {
            AddRowToField(sender, e);
        }

        private void RemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selection. Every selected item is cast to PreferenceKey.
            if (_ArrayTableView.SelectedItems != null && _ArrayTableView.SelectedItems.Count > 0)
            {
                // Get actually selected PreferenceKeys from the selected items
                var selectedPrefKeys = new List<PreferenceKey>();
                // SelectedItems is copied first, because removing from the bound list changes the
                // grid's selection while it would be enumerated.
                foreach (PreferenceKey selectedItem in _ArrayTableView.SelectedItems)
                {
                    selectedPrefKeys.Add(selectedItem);
                }

                foreach (var selectedPrefKey in selectedPrefKeys)
                {
                    ((BindingList<PreferenceKey>)Field.Value).Remove(selectedPrefKey);
                }
                
                // An emptied list is replaced by null so the field is unset rather than an empty
                // array; AddRowToField creates a new list on the next add.
                if (((BindingList<PreferenceKey>)Field.Value).Count() == 0)
                    Field.Value = null;
                
                // Validation is called here because the ListChanged handler reacts only to
                // additions and item changes, not to deletions.
                ValidateAndNotifyOfChange();
            }
        }

        /// <summary>
        /// Picks the column type in three passes: a usable RangeList gives a combo box; otherwise
        /// ControlType "string" or "bundle-id" gives a special column; otherwise Kind gives a text
        /// or checkbox column. A prototype that matches none of these gets no column.
        /// </summary>
        private void AddTableColumn(PFMKeyPrototype columnPrototype)
        {
            // This will hold our column
            DataGridColumn tableColumn = null;

            // Each row is a PreferenceKey, and each column of the row holds one of its subkey's values
            string pathName;
            // Rows of a dictionary array bind through the dictionary indexer. For example, a
            // subkey named Port gives Value[Port].Value, the Value of that subkey's PreferenceKey.
            // Rows of a plain array bind to their own Value.
            if (UnderlyingSubkeyPrototype.Kind == PFMKeyPrototype.Kinds.dictionary)
                pathName = "Value[" + columnPrototype.Name + "].Value";
            else
                pathName = "Value";

            if (columnPrototype.RangeList != null)
            {
                // Create a DataGridComboBox
                var converterTuple = ComboBoxFieldViewController.ConvertersForComboBoxBinding(columnPrototype);
                // If either converter is missing, the combo box is skipped and the later passes
                // choose the column.
                if (converterTuple.Item1 != null && converterTuple.Item2 != null)
                {
                    // Items come from RangeList through the first converter and are shown by
                    // StringValue; the selected value is written back two-way through the second
                    // converter.
                    var comboBoxCol = new DataGridComboBoxColumn {
                        DisplayMemberPath = "StringValue" // A property of DictionaryOption
                    };
                    var itemsBinding = new Binding() {
                        Source = columnPrototype.RangeList,
                        Converter = converterTuple.Item1
                    };
                    BindingOperations.SetBinding(comboBoxCol, DataGridComboBoxColumn.ItemsSourceProperty, itemsBinding);

                    var selectedValueBinding = new Binding() {
                        Path = new PropertyPath(pathName),
                        Converter = converterTuple.Item2,
                        Mode = BindingMode.TwoWay
                    };
                    comboBoxCol.SelectedValueBinding = selectedValueBinding;

                    tableColumn = comboBoxCol;
                }
            }

            // String, potentially with custom content controls.
            if (tableColumn == null)
                switch (columnPrototype.ControlType)
                {
                    case "string":
                        // The multi-line column is used only when the string controller supports
                        // this Kind and TypeAdapter; otherwise the Kind pass below picks the
                        // column.
                        if (StringFieldViewController.IsSupportingPropertyOfKind(columnPrototype.Kind, columnPrototype.TypeAdapter))
                        {
                            var multiLineStringCol = new DataGridMultilLineTextColumn {
                                Binding = new Binding {
                                    Path = new PropertyPath(pathName),
                                    Converter = StringFieldViewController.GetValueTransformerForPrototype(columnPrototype)
                                }
                            };
                            
                            tableColumn = multiLineStringCol;
                        }
                        break;
                    case "bundle-id":
                        if (columnPrototype.Kind == PFMKeyPrototype.Kinds.@string)
                        {
                            // Bundle IDs are edited with an app picker, and the converter maps
                            // between the stored string and the picker's app object.
                            var appSelectorCol = new DataGridAppSelectorColumn {
                                Binding = new Binding {
                                    Path = new PropertyPath(pathName),
                                    Converter = new StringToItunesQueryHelperAppObjectValueConverter(),
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged // Update the UI when the user selects a new item
                                }
                            };

                            tableColumn = appSelectorCol;
                        }
                        break;
                    default:
                        break;
                }

            // Default: 
            if(tableColumn == null)
                switch (columnPrototype.Kind)
                {
                    case PFMKeyPrototype.Kinds.@string:
                        // Plain strings go through NullifiedStringConverter.Shared instead of the
                        // prototype-specific transformer used in the string case above.
                        var multiLineStringCol = new DataGridMultilLineTextColumn {
                            Binding = new Binding {
                                Path = new PropertyPath(pathName),
                                Converter = NullifiedStringConverter.Shared
                            }
                        };

                        tableColumn = multiLineStringCol;
                        break;
                    case PFMKeyPrototype.Kinds.boolean:
                        var boolCol = new DataGridCheckBoxColumn {
                            Binding = new Binding {
                                Path = new PropertyPath(pathName),
                            }
                        };
                        // Recording this lets the data-context handler fill null checkbox values
                        // in loaded rows.
                        ArrayContainsBooleanPresentation = true;

                        tableColumn = boolCol;
                        break;
                    case PFMKeyPrototype.Kinds.integer:
                        // Integers and reals are edited as text through their string converters.
                        var intCol = new DataGridTextColumn {
                            Binding = new Binding {
                                Path = new PropertyPath(pathName),
                                Converter = new IntegerToStringConverter()
                            }
                        };

                        tableColumn = intCol;
                        break;
                    case PFMKeyPrototype.Kinds.real:
                        var floatCol = new DataGridTextColumn {
                            Binding = new Binding {
                                Path = new PropertyPath(pathName),
                                Converter = new FloatToStringConverter()
                            }
                        };

                        tableColumn = floatCol;
                        break;
                    default:
                        break;
                }


            if (tableColumn != null)
            {
                tableColumn.Header = columnPrototype.Title;
                // A star width of 1 on every column splits the grid width evenly among the
                // columns.
                tableColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                _ArrayTableView.Columns.Add(tableColumn);
            }
        }

        /// <summary>
        /// Builds one new element key and appends it to the list in Field.Value, creating the list
        /// if needed. The append raises ListChanged, which triggers validation.
        /// </summary>
        public void AddRowToField(object sender, RoutedEventArgs e)
        {
            object initialValue = null;

            // Some keys require extra work before a manually-created row will be valid
            if (!ArrayRepresentsDictionaries)
            {
                // *Bundle ID*: We need the user to select an app.
                if(UnderlyingSubkeyPrototype?.ControlType == "bundle-id")
                {
                    // The app is chosen before anything is created, so a cancelled selector leaves
                    // Field.Value untouched.
                    if(UnderlyingSubkeyPrototype?.Kind == PFMKeyPrototype.Kinds.@string)
                    {
                        var appObject = AppSelectorStatus.ShowAppSelectorSheet(Window.GetWindow(this));
                        if (appObject != null)
                        {
                            initialValue = appObject.BundleId;
                        }
                        else
                        {
                            // The user cancelled the app selector, so no row is added.
                            return;
                        }
                    }
                }
            }

            // Adding the first row creates the list that the grid binds to.
            if (Field.Value == null)
                Field.Value = new BindingList<PreferenceKey>();

            // Subscribe to the ListChanged event
            ((BindingList<PreferenceKey>)Field.Value).ListChanged += ArrayFieldViewController_ListChanged;

            PreferenceKey firstKey;
            if (initialValue == null)
                firstKey = new PreferenceKey(UnderlyingSubkeyPrototype, Field); // will create its Value from the Default Value or a sensible guess
            else
                firstKey = new PreferenceKey(UnderlyingSubkeyPrototype, initialValue, Field);

            // The element key's generated Value is replaced by a dictionary holding a fresh key
            // for each subkey, keyed by prototype Name, which is what the Value[Name].Value column
            // paths index.
            if (ArrayRepresentsDictionaries)
            {
                // Each subkey of the underlying dictionary needs to be a PreferenceKey in a dictionary assigned to the Value of the new PreferenceKey
                var subDict = new Dictionary<string, PreferenceKey>();
                var underlyingDictSubkeyArray = UnderlyingSubkeyPrototype.Subkeys;
                if (underlyingDictSubkeyArray != null)
                {
                    foreach (var underlyingDictSubkey in underlyingDictSubkeyArray)
                    {
                        // Casting null selects the constructor whose second parameter is a
                        // PreferenceKey.
                        var subKey = new PreferenceKey(underlyingDictSubkey, (PreferenceKey)null);
                        // Dictionary.Add throws if two subkeys share a Name.
                        subDict.Add(subKey.Prototype.Name, subKey);
                    }
                }
                firstKey.Value = subDict;
            }

            // Filling before Add means the validation triggered by ItemAdded already sees the
            // defaults.
            FillInForNullBooleanValues(firstKey);

            ((BindingList<PreferenceKey>)Field.Value).Add(firstKey);
        }

        private void ArrayFieldViewController_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Re-validate when a row is added or changed.
            //
            // This functionality could be implemented in relevant methods, but doing it all here means that it's
            // less likely that something would get forgotten and break abruptly later on.
            //
            if(e.ListChangedType == ListChangedType.ItemChanged || e.ListChangedType == ListChangedType.ItemAdded)
                ValidateAndNotifyOfChange();
        }

        private void _ArrayTableView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click on the grid adds a row; marking the event handled keeps the grid from
            // also processing the click.
            if(e.ClickCount == 2)
            {
                e.Handled = true;
                AddRowToField(sender, e);
            }
        }

        /// <summary>
        /// Gives null checkbox-style values a concrete value and recurses into dictionary values. A
        /// boolean gets its bool default or false; an integer with ControlType "boolean" gets its
        /// Int64 default or 0, so a default of 1 yields 1L. Non-null values and other kinds are
        /// left alone.
        /// </summary>
        public static void FillInForNullBooleanValues(PreferenceKey field)
        {
            switch (field.Prototype.Kind)
            {
                case PFMKeyPrototype.Kinds.boolean:
                    if (field.Value == null)
                    {
                        if (field.Prototype.DefaultValue is bool defaultBool)
                            field.Value = defaultBool;
                        else
                            field.Value = false;
                    }
                    break;
                case PFMKeyPrototype.Kinds.integer:
                    if (field.Prototype.ControlType == "boolean" && field.Value == null)
                    {
                        if (field.Prototype.DefaultValue.TryGetInt64(out var defaultInt))
                        {
                            // Booleans presented as integers are stored as Int64 values
                            field.Value = defaultInt;
                        } 
                        else
                            field.Value = Convert.ToInt64(0);
                    }
                    break;
                case PFMKeyPrototype.Kinds.dictionary:
                    if(field.Value is Dictionary<string, PreferenceKey> dictValue)
                    {
                        foreach(var subkey in dictValue.Values)
                        {
                            FillInForNullBooleanValues(subkey);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
