/*
 * Adds a fixed line of text to the shell file dialog. It keeps no state and has nothing to read
 * back after the dialog closes.
 */
using System.Collections.Generic;

namespace NORSANEX.ModernFileDialogs.Controls
{
    public class FileDialogText : FileDialogControl
    {
        readonly string text;

        public FileDialogText(string text)
        {
            this.text = text;
        }

        internal override void AddTo(IFileDialogCustomize customize, List<FileDialogControl> attached)
        {
            customize.AddText(Id, text);
        }
    }
}
