namespace ViewKit
{
    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
    }
}
