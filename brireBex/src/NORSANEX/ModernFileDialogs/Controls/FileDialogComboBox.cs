namespace NORSANEX.ModernFileDialogs.Controls
{
    public class FileDialogComboBox : FileDialogItemList
    {
        public FileDialogComboBox() : base(new string[0])
        {
        }

        /// <summary>
        /// Built with items, it starts with the first one selected, in the dialog too.
        /// </summary>
        public FileDialogComboBox(string[] items) : base(items)
        {
            if (items.Length > 0) SelectedIndex = 0;
        }

        internal override void AddList(IFileDialogCustomize customize)
        {
            customize.AddComboBox(Id);
        }
    }
}
