using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ViewKit
{
    /// <summary>
    /// A sidebar list of items with a highlighted selection. Each item shows its Title and, when it
    /// has one, its Symbol.
    /// </summary>
    public partial class HighlightListViewController : UserControl
    {
        /// <summary>
        /// Raised with the item the selection moved to.
        /// </summary>
        public event Action<object> OnSelect;

        public HighlightListViewController()
        {
            InitializeComponent();
        }

        public void SetItems(IEnumerable<object> items)
        {
            ItemsListBox.ItemsSource = items.ToList();
        }

        public void SelectFirstItem()
        {
            if (ItemsListBox.Items.Count > 0)
                ItemsListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Selects the first item whose Title property equals title; nothing changes when none does.
        /// </summary>
        public void SelectItemWithTitle(string title)
        {
            var item = ItemsListBox.Items.Cast<object>().FirstOrDefault(i => i.GetType().GetProperty("Title")?.GetValue(i) as string == title);
            if (item != null)
                ItemsListBox.SelectedItem = item;
        }

        private void ItemsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ItemsListBox.SelectedItem != null)
                OnSelect?.Invoke(ItemsListBox.SelectedItem);
        }
    }
}
