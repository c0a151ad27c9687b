/*
 * Single text box instrument that hands its _ValueTextBox to the TextBasedInstrument base through
 * GetTextControl.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace brireBex.Instruments
{
    /// <summary>
    /// Interaction logic for StringInstrument.xaml
    /// </summary>
    public partial class StringInstrument : TextBasedInstrument
    {
        public StringInstrument()
        {
            InitializeComponent();
        }

        protected override Control GetTextControl()
        {
            return _ValueTextBox;
        }
    }
}
