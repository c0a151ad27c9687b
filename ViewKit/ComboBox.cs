namespace ViewKit
{
    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }
}
