/*
 * Wraps a check button of the shell file dialog. AddTo creates it with the current IsChecked
 * value, and OnCheckButtonToggled follows each toggle while the dialog is open. ReadBack then
 * copies the dialog's final state into IsChecked.
 */
using System.Collections.Generic;

namespace NORSANEX.ModernFileDialogs.Controls
{
    public class FileDialogCheckButton : FileDialogControl
    {
        readonly string label;

        /// <summary>
        /// Set before the dialog opens; holds the user's choice once the dialog is accepted.
        /// </summary>
        public bool IsChecked { get; set; }

        public FileDialogCheckButton(string label)
        {
            this.label = label;
        }

        internal override void AddTo(IFileDialogCustomize customize, List<FileDialogControl> attached)
        {
            customize.AddCheckButton(Id, label, IsChecked);
        }

        internal override void OnCheckButtonToggled(bool isChecked)
        {
            IsChecked = isChecked;
        }

        internal override void ReadBack()
        {
            // This asks the dialog directly instead of relying on toggle events alone.
            // GetCheckButtonState is not PreserveSig, so a failing call throws here.
            Customize.GetCheckButtonState(Id, out bool isChecked);
            IsChecked = isChecked;
        }
    }
}
