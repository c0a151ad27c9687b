namespace NORSANEX.ModernFileDialogs
{
    /// <summary>
    /// An open dialog that chooses a folder; FileName is the folder's path.
    /// </summary>
    public class OpenFolderDialog : FileDialog
    {
        internal override IFileDialog CreateDialog()
        {
            return (IFileDialog)new FileOpenDialogCoClass();
        }

        internal override uint Options
        {
            get { return ShellInterop.FOS_PICKFOLDERS; }
        }
    }
}
