/*
 * Code-behind for a popover user control; the given element becomes the DataContext before
 * InitializeComponent loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace brireBex.View_Controllers
{
    /// <summary>
    /// Interaction logic for PlatformsPopover.xaml
    /// </summary>
    public partial class PlatformsPopover : UserControl
    {
        public PlatformsPopover(FrameworkElement dataContext)
        {
            DataContext = dataContext;
            InitializeComponent();
        }
    }
}
