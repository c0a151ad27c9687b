/*
 * Code-behind for a user control whose content is defined entirely in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using brireBex.View_Models;

namespace brireBex.Views
{
    public partial class NotConfiguredView : UserControl
    {
        public NotConfiguredView()
        {
            InitializeComponent();
        }
    }
}
