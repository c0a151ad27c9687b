/*
 * A field view for a PreferenceKey whose code only passes the key to the FieldViewController base
 * constructor and then loads the layout defined in XAML.
 */
using brireBex.Model;
using System.Windows;
using System.Windows.Controls;

namespace brireBex.Field_Controllers.Specialty_Field_Controllers
{
    /// <summary>
    /// Interaction logic for AppSelectorFieldViewController.xaml
    /// </summary>
    public partial class AppSelectorFieldViewController : FieldViewController
    {
        public AppSelectorFieldViewController(PreferenceKey field) : base(field)
        {
            InitializeComponent();
        }
    }
}
