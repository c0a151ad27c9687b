using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Threading;

using NORSANEX.ModernFileDialogs.Controls;

namespace NORSANEX.ModernFileDialogs
{
    /// <summary>
    /// The OK button of the dialog; an empty label keeps the system's.
    /// </summary>
    public class FileDialogButton
    {
        public string CustomLabel { get; set; }
    }

    /// <summary>
    /// The Windows common item dialog, set up from the properties, with the custom controls shown in
    /// its custom area. The dialog is created anew by each ShowDialog and released when it closes.
    /// </summary>
    public abstract class FileDialog
    {
        public string DefaultExt { get; set; }

        /// <summary>
        /// File types in the "Label|*.a;*.b|Other label|*.c" form.
        /// </summary>
        public string Filter { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Before showing, the name proposed; after, the full path of the (first) chosen item.
        /// </summary>
        public string FileName { get; set; } = "";

        public string[] FileNames { get; private set; } = new string[0];

        public string InitialDirectory { get; set; }

        public FileDialogButton OkButton { get; } = new FileDialogButton();

        public Collection<FileDialogControl> CustomControls { get; } = new Collection<FileDialogControl>();

        /// <summary>
        /// Raised while the dialog is open whenever the user's selection changes; the sender is
        /// this dialog.
        /// </summary>
        public event EventHandler SelectionChanged;

        // The controls added to the open dialog, the one with id n at n - 1.
        readonly List<FileDialogControl> attachedControls = new List<FileDialogControl>();
        bool controlStatesApplied;

        /// <summary>
        /// Splits a filter into file types: odd parts are labels, even parts their patterns.
        /// </summary>
        public static COMDLG_FILTERSPEC[] ParseFilter(string filter)
        {
            var parts = string.IsNullOrEmpty(filter) ? new string[0] : filter.Split('|');
            var fileTypes = new COMDLG_FILTERSPEC[parts.Length / 2];
            for (int i = 0; i < fileTypes.Length; i++)
            {
                fileTypes[i] = new COMDLG_FILTERSPEC { pszName = parts[2 * i], pszSpec = parts[2 * i + 1] };
            }
            return fileTypes;
        }

        internal abstract IFileDialog CreateDialog();

        /// <summary>
        /// Options the kind of dialog adds to the system's defaults.
        /// </summary>
        internal abstract uint Options { get; }

        /// <summary>
        /// Called with the dialog about to be shown, then with null once it is closed.
        /// </summary>
        internal virtual void Opened(IFileDialog dialog)
        {
        }

        internal virtual string[] Results(IFileDialog dialog)
        {
            dialog.GetResult(out IShellItem item);
            item.GetDisplayName(ShellInterop.SIGDN_FILESYSPATH, out string path);
            return new[] { path };
        }

        internal virtual int OverwriteResponse()
        {
            return ShellInterop.FDEOR_DEFAULT;
        }

        /// <summary>
        /// Shows the dialog owned by the active window. True when the user chose, false when
        /// cancelled.
        /// </summary>
        public bool? ShowDialog()
        {
            var dialog = CreateDialog();
            uint cookie = 0;
            try
            {
                dialog.GetOptions(out uint options);
                dialog.SetOptions(options | Options | ShellInterop.FOS_FORCEFILESYSTEM | ShellInterop.FOS_NOCHANGEDIR);
                var fileTypes = ParseFilter(Filter);
                if (fileTypes.Length > 0) dialog.SetFileTypes((uint)fileTypes.Length, fileTypes);
                if (!string.IsNullOrEmpty(Title)) dialog.SetTitle(Title);
                if (!string.IsNullOrEmpty(OkButton.CustomLabel)) dialog.SetOkButtonLabel(OkButton.CustomLabel);
                if (!string.IsNullOrEmpty(FileName)) dialog.SetFileName(FileName);
                if (!string.IsNullOrEmpty(InitialDirectory) && Directory.Exists(InitialDirectory))
                {
                    var iid = ShellInterop.IID_IShellItem;
                    ShellInterop.SHCreateItemFromParsingName(InitialDirectory, IntPtr.Zero, ref iid, out IShellItem folder);
                    dialog.SetFolder(folder);
                }
                controlStatesApplied = false;
                if (CustomControls.Count > 0)
                {
                    var customize = (IFileDialogCustomize)dialog;
                    foreach (var control in CustomControls)
                    {
                        control.Attach(customize, attachedControls);
                    }
                }
                dialog.Advise(new Events(this), out cookie);
                Opened(dialog);

                int result = dialog.Show(ShellInterop.GetActiveWindow());
                if (result == ShellInterop.ERROR_CANCELLED) return false;
                Marshal.ThrowExceptionForHR(result);

                FileNames = Results(dialog);
                FileName = FileNames.Length > 0 ? FileNames[0] : "";
                return true;
            }
            finally
            {
                Opened(null);
                foreach (var control in attachedControls)
                {
                    control.Customize = null;
                }
                attachedControls.Clear();
                if (cookie != 0) dialog.Unadvise(cookie);
                Marshal.FinalReleaseComObject(dialog);
            }
        }

        /// <summary>
        /// Receives the dialog's events; the dialog asks the same object for the control events.
        /// </summary>
        sealed class Events : IFileDialogEvents, IFileDialogControlEvents
        {
            readonly FileDialog owner;

            public Events(FileDialog owner)
            {
                this.owner = owner;
            }

            FileDialogControl Control(int id)
            {
                return id >= 1 && id <= owner.attachedControls.Count ? owner.attachedControls[id - 1] : null;
            }

            // The controls' values are read while the dialog still shows them.
            public int OnFileOk(IntPtr pfd)
            {
                foreach (var control in owner.attachedControls)
                {
                    control.ReadBack();
                }
                return ShellInterop.S_OK;
            }

            public int OnFolderChanging(IntPtr pfd, IntPtr psiFolder) => ShellInterop.S_OK;

            // Called first as the dialog opens. The controls' states are set only after the dialog
            // has laid out its controls (the queued call runs in its message loop), since some
            // implementations never show again a control that was hidden before then.
            public int OnFolderChange(IntPtr pfd)
            {
                if (!owner.controlStatesApplied)
                {
                    owner.controlStatesApplied = true;
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (var control in owner.attachedControls)
                        {
                            control.ApplyState();
                        }
                    }));
                }
                return ShellInterop.S_OK;
            }

            public int OnSelectionChange(IntPtr pfd)
            {
                owner.SelectionChanged?.Invoke(owner, EventArgs.Empty);
                return ShellInterop.S_OK;
            }

            public int OnShareViolation(IntPtr pfd, IntPtr psi, out int pResponse)
            {
                pResponse = 0;
                return ShellInterop.S_OK;
            }

            public int OnTypeChange(IntPtr pfd) => ShellInterop.S_OK;

            public int OnOverwrite(IntPtr pfd, IntPtr psi, out int pResponse)
            {
                pResponse = owner.OverwriteResponse();
                return ShellInterop.S_OK;
            }

            public int OnItemSelected(IntPtr pfdc, int dwIDCtl, int dwIDItem)
            {
                Control(dwIDCtl)?.OnItemSelected(dwIDItem);
                return ShellInterop.S_OK;
            }

            public int OnButtonClicked(IntPtr pfdc, int dwIDCtl) => ShellInterop.S_OK;

            public int OnCheckButtonToggled(IntPtr pfdc, int dwIDCtl, bool bChecked)
            {
                Control(dwIDCtl)?.OnCheckButtonToggled(bChecked);
                return ShellInterop.S_OK;
            }

            public int OnControlActivating(IntPtr pfdc, int dwIDCtl) => ShellInterop.S_OK;
        }
    }
}
