/*
 * Lets the user attach a file's raw bytes as a preference key's value, or clear it. The static
 * ShowFileLoadDialog picks the file, applies the prototype's extension filter and signature check,
 * reads it, and reports each failure in its own error box, so callers only ever receive bytes or
 * null.
 */
using NORSANEX.ModernFileDialogs;
using brireBex.Model;
using brireBex.Prototype;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using DevKit.Alert;
using brireBex.Properties;
using NORSANEX.Helpers;
using NORSANEX.Manifests;
using brireBex.Custom_Controls;

namespace brireBex.Instruments
{
    /// <summary>
    /// Interaction logic for DataInstrument.xaml
    /// </summary>
    public partial class DataInstrument : ButtonsInstrument
    {
        public DataInstrument()
        {
            InitializeComponent();

            // Shows the shell's large icon for an empty extension as the placeholder file picture.
            var imageSource = IconExtension.ConvertToImageSource(FS.IconForFileExtension("", FS.ShellIconSize.Large, 128));
            _FileIcon.Source = imageSource;
        }

        private void ChooseButtonclicked(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is PreferenceKey key))
                return;

            // Null covers both cancellation and a failure already shown to the user, so the value
            // stays unchanged in either case.
            byte[] blob = ShowFileLoadDialog(key.Prototype);
            if (blob != null)
                key.Value = blob;
        }

        private void RemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is PreferenceKey key))
                return;

            key.Value = null;
        }

        private string ChooseButtonDefaultText = MainStrings.Choose000_UserAction;
        private string ChooseButtonReplaceText = MainStrings.Replace000_UserAction;

        public static byte[] ShowFileLoadDialog(PFMKeyPrototype prototype)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Multiselect = false
            };
            // Without an extension list the dialog gets no filter and any file can be picked.
            if (prototype.AllowedFileExtensions is List<string> extensionList)
                openFileDialog.Filter = Utilities.ComposeFilterString(extensionList, null);
            bool gotUsableResponse = openFileDialog.ShowDialog().GetValueOrDefault();

            if (!gotUsableResponse || openFileDialog.FileName is null || openFileDialog.FileName == string.Empty)
                return null; // User said No.

            // The signature check runs only when the prototype lists signatures; a file that
            // matches none of them is rejected before any of its bytes are read into the value.
            if (prototype.AllowedDataSignatures is List<byte[]> signatures &&
                new System.Uri(openFileDialog.FileName) is System.Uri fileURL &&
                !Utilities.IsFileHavingAnySignature(fileURL, signatures))
            {
                Box.Error(MainStrings.FileIncompatible_Error_Info,
                          MainStrings.FileIncompatible_Error_Title);
                return null;
            }

            byte[] blob = null;
            // Read errors are shown here rather than thrown, unlike the plist loader, so the
            // caller needs no exception handling.
            try
            {
                blob = File.ReadAllBytes(openFileDialog.FileName);
            }
            catch
            {
                Box.Error(WindowsStrings.SelectedFileLoadFailure_Error_Info,
                          WindowsStrings.SelectedFileLoadFailure_Error_Title);
                return null;
            }

            if (blob == null)
            {
                Box.Error(WindowsStrings.SelectedFileLoadFailure_Error_Info,
                          WindowsStrings.SelectedFileLoadFailure_Error_Title);
                return null;
            }

            return blob;
        }
    }
}
