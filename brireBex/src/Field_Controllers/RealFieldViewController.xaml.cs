/*
 * Edits real numbers in a text box. FloatToStringConverter validates typed and pasted text through
 * the base class, and a paste handler drops text that would not convert.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using brireBex.Model;
using brireBex.View_Controllers.Value_Converters;

namespace brireBex.Field_Controllers
{
	/// <summary>
	/// Interaction logic for RealFieldViewController.xaml
	/// </summary>
	public partial class RealFieldViewController : TextFieldBasedFieldViewController
	{
		public RealFieldViewController(PreferenceKey field)
			: base(field)
		{
			InitializeComponent();
			
			ValueConverter = new FloatToStringConverter();

			DataObject.AddPastingHandler(_ValueTextBox, ControlPasteHandler);
		}

		/// <summary>
		/// True turns on the base class's rebinding to one-way-to-source while the box is focused.
		/// </summary>
		protected override bool ShouldBindingModeChangeOnFocus()
		{
			return true;
		}
	}
}
