/*
 * Text-box instrument for real numbers: it converts with FloatToStringConverter and routes pastes
 * into its text box through the inherited ControlPasteHandler.
 */
using System.Windows;
using brireBex.Properties;
using brireBex.View_Controllers.Value_Converters;

namespace brireBex.Instruments
{
  /// <summary>
  ///   Interaction logic for RealInstrument.xaml
  /// </summary>
  public partial class RealInstrument : TextBasedInstrument
  {
    public RealInstrument()
    {
      InitializeComponent();

      ValueConverter = new FloatToStringConverter();
      DataObject.AddPastingHandler(_ValueTextBox, ControlPasteHandler);
    }

    /// <summary>
    /// Always true, so the base class's focus-dependent binding-mode switch applies here.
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
