/*
 * Provides the shared base for list-style dialog controls: a collection of text items, a selected
 * index and an event raised when the user picks an item. AddTo lets the subclass create the empty
 * list, adds each item with its position as item id, then applies any preset selection. While the
 * dialog is open, OnItemSelected and the SelectedIndex setter keep the field and the dialog in
 * step. ReadBack stores the final choice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NORSANEX.ModernFileDialogs.Controls
{
    public class FileDialogItem
    {
        public string Text { get; }

        public FileDialogItem(string text)
        {
            Text = text;
        }
    }

    public class FileDialogItemCollection : Collection<FileDialogItem>
    {
        public void Add(string text)
        {
            Add(new FileDialogItem(text));
        }
    }

    public class FileDialogItemEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A control that shows a list of items of which one is selected; each item's id in the dialog
    /// is its index.
    /// </summary>
    public abstract class FileDialogItemList : FileDialogControl
    {
        /// <summary>
        /// The index lives in this field so that a selection made before the dialog exists can be
        /// applied later by AddTo.
        /// </summary>
        int selectedIndex = -1;

        public FileDialogItemCollection Items { get; } = new FileDialogItemCollection();

        public event EventHandler<FileDialogItemEventArgs> ItemSelected;

        /// <summary>
        /// A null array throws as soon as the foreach starts.
        /// </summary>
        protected FileDialogItemList(string[] items)
        {
            foreach (var item in items)
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// -1 while nothing is selected. Setting it while the dialog is open selects the item there.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                // When Customize is null the value is only stored, and AddTo applies it once the
                // list is added. A negative value is stored without changing the dialog.
                if (value >= 0) Customize?.SetSelectedControlItem(Id, value);
            }
        }

        public FileDialogItem SelectedItem
        {
            // Returns null for -1 and for any index past the end. For example, 5 with three items
            // gives null.
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
        }

        internal abstract void AddList(IFileDialogCustomize customize);

        internal override void AddTo(IFileDialogCustomize customize, List<FileDialogControl> attached)
        {
            AddList(customize);
            for (int i = 0; i < Items.Count; i++)
            {
                // Item ids are the positions 0 to Count-1, so a selected index can be passed as an
                // item id. For example, the third item gets id 2.
                customize.AddControlItem(Id, i, Items[i].Text);
            }
            if (selectedIndex >= 0) customize.SetSelectedControlItem(Id, selectedIndex);
        }

        internal override void OnItemSelected(int item)
        {
            selectedIndex = item;
            // The index is stored before the event fires, so handlers that read SelectedIndex or
            // SelectedItem already see the new choice.
            ItemSelected?.Invoke(this, new FileDialogItemEventArgs());
        }

        internal override void ReadBack()
        {
            // A failure code, such as when nothing is chosen, leaves the previous index in place.
            if (Customize.GetSelectedControlItem(Id, out int item) == ShellInterop.S_OK) selectedIndex = item;
        }
    }
}
