namespace NORSANEX.ModernFileDialogs.Controls
{
    public class FileDialogComboBox : FileDialogItemList
    {
        public FileDialogComboBox() : base(new string[0])
        {
        }

        public FileDialogComboBox(string[] items) : base(items)
        {
        }

        internal override void AddList(IFileDialogCustomize customize)
        {
            customize.AddComboBox(Id);
        }
    }
}
