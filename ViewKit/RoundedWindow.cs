namespace ViewKit
{
    /// <summary>
    /// The base of the kit's dialogs and windows, usable as a XAML root.
    /// </summary>
    public class RoundedWindow : Window
    {
    }
}
