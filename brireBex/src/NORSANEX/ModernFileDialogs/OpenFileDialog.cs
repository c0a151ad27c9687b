/*
 * Specializes FileDialog for opening files. It creates the open-dialog COM object and turns
 * Multiselect into option bits. When the dialog is shown, it sets the default extension and keeps
 * a reference to the dialog so SelectedItems can query the live selection. Results reads the
 * accepted paths after the user confirms.
 */
using System.Collections.Generic;

namespace NORSANEX.ModernFileDialogs
{
    public class OpenFileDialog : FileDialog
    {
        IFileOpenDialog openDialog;

        public bool Multiselect { get; set; }

        /// <summary>
        /// While the dialog is open, the paths of the items the user has selected so far; once it
        /// is closed, the chosen paths.
        /// </summary>
        public IEnumerable<string> SelectedItems
        {
            get
            {
                // With no dialog reference held, the getter falls back to FileNames.
                if (openDialog == null) return FileNames;
                try
                {
                    openDialog.GetSelectedItems(out IShellItemArray items);
                    // Each read builds a fresh array, so the result is a snapshot of the selection
                    // at that moment.
                    return ShellInterop.Paths(items);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // Nothing is selected.
                    return new string[0];
                }
            }
        }

        internal override IFileDialog CreateDialog()
        {
            return (IFileDialog)new FileOpenDialogCoClass();
        }

        internal override uint Options
        {
            // Contributes only the multiselect bit. For example, Multiselect true gives 0x200 and
            // false gives 0.
            get { return Multiselect ? ShellInterop.FOS_ALLOWMULTISELECT : 0; }
        }

        internal override void Opened(IFileDialog dialog)
        {
            // The extension is applied only to a non-null dialog, and only when DefaultExt has
            // text.
            if (dialog != null && !string.IsNullOrEmpty(DefaultExt)) dialog.SetDefaultExtension(DefaultExt);
            // A null dialog casts to null, which clears openDialog.
            openDialog = (IFileOpenDialog)dialog;
        }

        internal override string[] Results(IFileDialog dialog)
        {
            ((IFileOpenDialog)dialog).GetResults(out IShellItemArray items);
            // The paths come back in the dialog's order. With Multiselect off, the array holds one
            // path.
            return ShellInterop.Paths(items);
        }
    }
}
