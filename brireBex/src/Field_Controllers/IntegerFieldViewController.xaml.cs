/*
 * Edits integer values in a text box. IntegerToStringConverter serves as the base class's
 * validator for typed and pasted text, and a paste handler rejects clipboard text that would not
 * convert.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using brireBex.Model;
using brireBex.View_Controllers.Value_Converters;

namespace brireBex.Field_Controllers
{
	/// <summary>
	/// Interaction logic for IntegerFieldViewController.xaml
	/// </summary>
	public partial class IntegerFieldViewController: TextFieldBasedFieldViewController
	{
		public IntegerFieldViewController(PreferenceKey field)
			: base(field)
		{
			InitializeComponent();
			
			ValueConverter = new IntegerToStringConverter();

			DataObject.AddPastingHandler(_ValueTextBox, ControlPasteHandler);
		}

		/// <summary>
		/// Returning true makes the base class switch the binding to one-way-to-source while the
		/// box has focus.
		/// </summary>
		protected override bool ShouldBindingModeChangeOnFocus()
		{
			return true;
		}
	}
}
