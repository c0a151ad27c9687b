/*
 * Toolbar code-behind: Escape clears the search field, and ActivateSearch gives the field focus
 * with its text selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace brireBex.View_Controllers
{
    /// <summary>
    /// Interaction logic for MainWindowToolbarController.xaml
    /// </summary>
    public partial class MainWindowToolbarController
    {
        public MainWindowToolbarController()
        {
            InitializeComponent();
        }

        private void SearchField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                SearchField.Text = "";
                // Marking Escape handled keeps it from reaching other handlers after the field is
                // cleared.
                e.Handled = true;
            }
        }

        public void ActivateSearch()
        {
            // Selecting before focusing lets typed input replace the current query.
            SearchField.SelectAll();
            SearchField.Focus();
        }
    }
}
