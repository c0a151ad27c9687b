using System.Windows.Controls;

namespace ViewKit
{
    /// <summary>
    /// One row of a preferences sidebar: its title, its symbol and the controller it shows.
    /// </summary>
    public class PreferencesItem
    {
        public string Title { get; }
        public UISymbol Symbol { get; }
        public UserControl Controller { get; }

        public PreferencesItem(string title, UISymbol symbol, UserControl controller)
        {
            Title = title;
            Symbol = symbol;
            Controller = controller;
        }
    }
}
