/*
 * Puts child controls under one label. AddTo opens the group, attaches each child in the order it
 * was added, then closes the group.
 */
using System.Collections.Generic;

namespace NORSANEX.ModernFileDialogs.Controls
{
    /// <summary>
    /// A labelled group; the controls added to it are shown together after its label.
    /// </summary>
    public class FileDialogVisualGroup : FileDialogControl
    {
        readonly string label;
        /// <summary>
        /// Children are held in insertion order, which is also the order in which they are attached
        /// to the dialog.
        /// </summary>
        readonly List<FileDialogControl> controls = new List<FileDialogControl>();

        public FileDialogVisualGroup(string label)
        {
            this.label = label;
        }

        public void Add(FileDialogControl control)
        {
            controls.Add(control);
        }

        internal override void AddTo(IFileDialogCustomize customize, List<FileDialogControl> attached)
        {
            customize.StartVisualGroup(Id, label);
            foreach (var control in controls)
            {
                // Each child must be attached between StartVisualGroup and EndVisualGroup to fall
                // inside this group; the same attached list is passed down to it.
                control.Attach(customize, attached);
            }
            customize.EndVisualGroup();
        }
    }
}
