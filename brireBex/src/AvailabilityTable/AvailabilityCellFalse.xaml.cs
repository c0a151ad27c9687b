/*
 * Loads its XAML layout; AvailabilityTable places it in cells whose value is false.
 */
using System.Windows;
using System.Windows.Controls;

namespace brireBex.AvailabilityTable
{
    public partial class AvailabilityCellFalse
    {
        public AvailabilityCellFalse()
        {
            InitializeComponent();
        }
    }
}
