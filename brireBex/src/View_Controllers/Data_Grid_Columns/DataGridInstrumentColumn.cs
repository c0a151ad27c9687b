/*
 * Defines a DataGrid column whose cells are instruments chosen from a key prototype. Setting
 * Prototype fixes the instrument type and whether the column is read-only. The grid then calls
 * GenerateElement or GenerateEditingElement, and both build an instrument and wrap it in a
 * DataGridCellInstrumentHost. That host takes the row item as its DataContext and gives the
 * instrument the key selected by BindingName. Display cells for text-based types use a non-editing
 * text instrument instead, and PrepareCellForEdit passes the start of an edit to a text-based
 * instrument.
 */
using System.Windows;
using System.Windows.Controls;
using brireBex.Instruments;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.View_Controllers.Field_Controllers.Data_Grid_Columns;

namespace brireBex.View_Controllers.Data_Grid_Columns
{
	/// <summary>
	/// NOTE: This column intentionally does not use bindings to access model data.
	/// Instead, it bubbles up to the dataitem and pulls the data directly.
	/// </summary>
	public class DataGridInstrumentColumn : DataGridColumn
	{
		PFMKeyPrototype prototype;
		public PFMKeyPrototype Prototype
		{
			get => prototype;
			set
			{
				prototype = value;
				if (value is PFMKeyPrototype prototypeValue)
				{
					// InstrumentType is derived only here, so it stays fixed until Prototype is
					// set again. Setting null keeps the previous InstrumentType and IsReadOnly.
					InstrumentType = InstrumentFactory.GetInstrumentTypeForKeyPrototype(prototypeValue, true);
					// Only text-based instrument types let the column take part in the grid's edit
					// mode; every other type makes the column read-only.
					IsReadOnly = !InstrumentFactory.IsTextBasedInstrumentType(InstrumentType);
				}
			}
		}
		public string BindingName = null;

		internal InstrumentFactory.Types InstrumentType;

		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			return GenerateInstrument(isEditing: true);
		}

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			return GenerateInstrument(isEditing: false);
		}

		protected FrameworkElement GenerateInstrument(bool isEditing)
		{
			PFMKeyPrototype prototype = Prototype;
			// Without a prototype no element is produced and the cell stays empty.
			if (prototype == null) return null;

			Instrument instrument;
			// Outside edit mode, text-based types show a non-editing text instrument whose value
			// converter is set from the same prototype and InstrumentType.
			if (!isEditing && InstrumentFactory.IsTextBasedInstrumentType(InstrumentType))
			{
				instrument = InstrumentFactory.GetInstrumentOfType(InstrumentFactory.Types.NonEditingText);
				if (instrument is NonEditingTextInstrument nonEditingTextInstrument)
				{
					nonEditingTextInstrument.SetValueConverterUsingPrototypeAndInstrumentType(prototype, InstrumentType);
				}
			}
			else
			{
				instrument = InstrumentFactory.GetInstrumentOfType(InstrumentType);
				// We remove the buttons in single-column grids because they conflict with the way a DataGrid
				// handles its cell UI.
				if (DataGridOwner is DataGrid dataGrid && dataGrid.Columns.Count == 1)
				{
					if (instrument is ButtonsInstrument buttonsInstrument) buttonsInstrument.ShowingButtons = false;
				}
			}

			// Set on every instrument, whether editing or not, before it is hosted.
			instrument.TableCellMode = true;

			// The host, not a binding, supplies the instrument's DataContext, and it drills into
			// BindingName when one is set.
			DataGridCellInstrumentHost instrumentPresenter = new DataGridCellInstrumentHost()
			{
				BindingName = this.BindingName,
				Content = instrument
			};

			return instrumentPresenter;
		}

		protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
		{
			// Only text-based instruments take part in edit preparation. The returned value is the
			// unedited value that the DataGrid keeps for cancelling the edit.
			if (editingElement is DataGridCellInstrumentHost instrumentHostElement &&
				instrumentHostElement.Content is TextBasedInstrument instrument)
			{
				return instrument.PrepareForEdit(editingEventArgs);
			}

			return null;
		}
	}
}
