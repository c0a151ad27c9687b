using System.Collections.Generic;

namespace NORSANEX.ModernFileDialogs.Controls
{
    /// <summary>
    /// A control added to the dialog's custom area. While the dialog is open, changes to IsVisible
    /// and IsEnabled show at once; the control's value is read back when the user accepts.
    /// </summary>
    public abstract class FileDialogControl
    {
        bool isVisible = true;
        bool isEnabled = true;

        // The id and the dialog are set only while the dialog is open.
        internal int Id;
        internal IFileDialogCustomize Customize;

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; ApplyState(); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; ApplyState(); }
        }

        internal void ApplyState()
        {
            Customize?.SetControlState(Id, (isEnabled ? ShellInterop.CDCS_ENABLED : 0) | (isVisible ? ShellInterop.CDCS_VISIBLE : 0));
        }

        /// <summary>
        /// Adds the control to the open dialog. Its id is its place in the list of added controls,
        /// plus one, so the dialog's events find it again. IsVisible and IsEnabled take effect
        /// once the dialog has opened.
        /// </summary>
        internal void Attach(IFileDialogCustomize customize, List<FileDialogControl> attached)
        {
            attached.Add(this);
            Id = attached.Count;
            Customize = customize;
            AddTo(customize, attached);
        }

        internal abstract void AddTo(IFileDialogCustomize customize, List<FileDialogControl> attached);

        internal virtual void ReadBack()
        {
        }

        internal virtual void OnItemSelected(int item)
        {
        }

        internal virtual void OnCheckButtonToggled(bool isChecked)
        {
        }
    }
}
