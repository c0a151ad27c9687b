/*
 * A text field view for a PreferenceKey whose code only passes the key to the
 * TextFieldBasedFieldViewController base and loads its XAML layout.
 */
using brireBex.Model;
using System.Windows;
using System.Windows.Controls;

namespace brireBex.Field_Controllers.Specialty_Field_Controllers
{
    /// <summary>
    /// Interaction logic for TextFieldViewController.xaml
    /// </summary>
    public partial class TextFieldViewController : TextFieldBasedFieldViewController
    {
        public TextFieldViewController(PreferenceKey field) : base(field)
        {
            InitializeComponent();
        }
    }
}
