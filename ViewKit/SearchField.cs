namespace ViewKit
{
    /// <summary>
    /// A text field for search terms, with its placeholder and clear button.
    /// </summary>
    public class SearchField : TextField
    {
    }
}
