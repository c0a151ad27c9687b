/*
 * Loads its XAML layout; AvailabilityTable places it in cells whose value is true.
 */
using System.Windows;
using System.Windows.Controls;

namespace brireBex.AvailabilityTable
{
    public partial class AvailabilityCellTrue
    {
        public AvailabilityCellTrue()
        {
            InitializeComponent();
        }
    }
}
