/*
 * Opens the indicator's context menu when the mouse is released on its content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace brireBex.View_Controllers
{
    public partial class ValueIndicator
    {
        public ValueIndicator()
        {
            InitializeComponent();
        }

        private void ContentControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ContextMenu != null)
            {
                // Anchors the menu to this indicator, so it opens next to it.
                ContextMenu.PlacementTarget = this;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
