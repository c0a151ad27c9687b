/*
 * Radio button form of FileDialogItemList; it only tells the dialog which kind of list to create.
 */
namespace NORSANEX.ModernFileDialogs.Controls
{
    public class FileDialogRadioButtonList : FileDialogItemList
    {
        public FileDialogRadioButtonList(string[] items) : base(items)
        {
        }

        internal override void AddList(IFileDialogCustomize customize)
        {
            customize.AddRadioButtonList(Id);
        }
    }
}
