using System.Windows;
using System.Windows.Controls;
using brireBex.Model;
using brireBex.Prototype;

namespace brireBex.Instruments {
	/// <summary>
	/// An control for editing values by directly typing into a text field.
	/// </summary>
	public partial class TextInstrument : TextBasedInstrument {

		/// <summary>
		/// A simple initializer.
		/// </summary>
		public TextInstrument() {
			InitializeComponent();
		}

		/// <summary>
		/// A reference to its input text field control.
		/// </summary>
		/// <returns>Its input text field.</returns>
		protected override Control GetTextControl() {
			// The text box named in the XAML is the control that the base class binds, validates
			// and focuses.
			return _ValueTextBox;
		}
	}
}
