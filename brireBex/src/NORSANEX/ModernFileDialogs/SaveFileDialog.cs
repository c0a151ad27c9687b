namespace NORSANEX.ModernFileDialogs
{
    public class SaveFileDialog : FileDialog
    {
        public bool ValidateNames { get; set; } = true;

        /// <summary>
        /// Whether DefaultExt is appended to a name typed without an extension.
        /// </summary>
        public bool AddExtension { get; set; } = true;

        /// <summary>
        /// The question asked before an existing file is replaced; null keeps the system's.
        /// </summary>
        public string OverwritePromptMessage { get; set; }

        internal override IFileDialog CreateDialog()
        {
            return (IFileDialog)new FileSaveDialogCoClass();
        }

        internal override uint Options
        {
            get { return ShellInterop.FOS_OVERWRITEPROMPT | (ValidateNames ? 0 : ShellInterop.FOS_NOVALIDATE); }
        }

        internal override void Opened(IFileDialog dialog)
        {
            if (dialog != null && AddExtension && !string.IsNullOrEmpty(DefaultExt)) dialog.SetDefaultExtension(DefaultExt);
        }

        internal override int OverwriteResponse()
        {
            if (string.IsNullOrEmpty(OverwritePromptMessage)) return ShellInterop.FDEOR_DEFAULT;
            var answer = ShellInterop.MessageBoxW(ShellInterop.GetActiveWindow(), OverwritePromptMessage, Title ?? "", ShellInterop.MB_YESNO | ShellInterop.MB_ICONWARNING);
            return answer == ShellInterop.IDYES ? ShellInterop.FDEOR_ACCEPT : ShellInterop.FDEOR_REFUSE;
        }
    }
}
