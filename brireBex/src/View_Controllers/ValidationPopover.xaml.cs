/*
 * Provides the validation settings popover, whose Reset click calls Reset on the
 * ValidationSettings in its DataContext and does nothing when the DataContext holds anything else.
 */
using System.Windows;
using System.Windows.Controls;

using brireBex.Settings_Objects;

namespace brireBex.View_Controllers
{
    /// <summary>
    /// Interaction logic for ValidationPopover.xaml
    /// </summary>
    public partial class ValidationPopover : UserControl
    {
        public ValidationPopover()
        {
            InitializeComponent();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is ValidationSettings validationSettings))
            {
                return;
            }

            validationSettings.Reset();
        }
    }
}
