/*
 * Text-box instrument for whole numbers: it converts with IntegerToStringConverter and routes
 * pastes into its text box through the inherited ControlPasteHandler.
 */
#nullable enable

using System.Windows;
using brireBex.Properties;
using brireBex.View_Controllers.Value_Converters;

namespace brireBex.Instruments
{
  /// <summary>
  ///   Interaction logic for IntegerInstrument.xaml
  /// </summary>
  public partial class IntegerInstrument : TextBasedInstrument
  {
    public IntegerInstrument()
    {
      InitializeComponent();

      ValueConverter = new IntegerToStringConverter();
      DataObject.AddPastingHandler(_ValueTextBox, ControlPasteHandler);
    }

    /// <summary>
    /// Always true, so the base class's focus-dependent binding-mode switch applies to this
    /// instrument.
    /// </summary>
    protected override bool ShouldBindingModeChangeOnFocus()
    {
      return true;
    }

    protected override System.Windows.Controls.TextBox GetTextBox()
    {
      return _ValueTextBox;
    }
  }
}
