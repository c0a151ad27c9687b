/*
 * Subclasses the ViewKit search field, setting its placeholder from L10N.Localize when
 * constructed.
 */
using ViewKit;

namespace DevKit
{
    public class SearchField : ViewKit.SearchField
    {
        public SearchField()
        {
            this.Placeholder = L10N.Localize("Search_UserAction", null);
        }
    }
}
