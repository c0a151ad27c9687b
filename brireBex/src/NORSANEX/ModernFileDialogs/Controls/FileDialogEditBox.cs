/*
 * Wraps a text box of the shell file dialog. AddTo shows the starting Text, and ReadBack replaces
 * it with whatever the user typed.
 */
using System.Collections.Generic;

namespace NORSANEX.ModernFileDialogs.Controls
{
    public class FileDialogEditBox : FileDialogControl
    {
        /// <summary>
        /// The setter is private, so callers only see the constructor text or the text taken by
        /// ReadBack.
        /// </summary>
        public string Text { get; private set; }

        public FileDialogEditBox(string text)
        {
            Text = text;
        }

        internal override void AddTo(IFileDialogCustomize customize, List<FileDialogControl> attached)
        {
            customize.AddEditBox(Id, Text);
        }

        internal override void ReadBack()
        {
            // An empty box may answer with a failure and no text.
            Text = Customize.GetEditBoxText(Id, out string text) == ShellInterop.S_OK ? text : "";
        }
    }
}
