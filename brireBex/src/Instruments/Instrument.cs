/*
 * Base control for all instruments that adds a TableCellMode dependency property. Each change of
 * that value makes the static callback call the virtual SetUpTableCellMode on the changed
 * instance, so subclasses override that hook to adapt to table cells.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using brireBex.Model;

namespace brireBex.Instruments
{
    public class Instrument:UserControl
    {
        public static DependencyProperty TableCellModeProperty =
            DependencyProperty.Register("TableCellMode", typeof(bool), typeof(Instrument), new PropertyMetadata(new PropertyChangedCallback(Instrument.OnTableCellModeChanged)));

        public bool TableCellMode
        {
            get { return (bool)GetValue(TableCellModeProperty); }
            set { SetValue(TableCellModeProperty, value); }
        }

        public static void OnTableCellModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (o is not Instrument changedInstrument)
                return;

            changedInstrument.SetUpTableCellMode();
        }

        /// <summary>
        /// Empty here, so instruments without a table layout ignore the flag.
        /// </summary>
        public virtual void SetUpTableCellMode()
        {

        }
    }
}
