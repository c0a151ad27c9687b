/*
 * Edits a dictionary-valued preference key as a whole Plist file rather than field by field.
 * Choosing a file reads its bytes and hands them to Field.SetValueToPlist; exporting asks
 * Field.ExportAsPlist for bytes and writes them to the chosen path; removing sets the value to
 * null. Failures are reported in message boxes, and only a successful import or a removal triggers
 * validation.
 */
using NORSANEX.Manifests;
using brireBex.Model;
using brireBex.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace brireBex.Field_Controllers
{
    public partial class CustomDictionaryFieldViewController : FieldViewController
    {
        public CustomDictionaryFieldViewController(PreferenceKey field) : base(field)
        {
            InitializeComponent();
        }

        private void ChooseButtonclicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = false;
            // The filter offers only the plist extension, labelled Plist.
            openFileDialog.Filter = Utilities.ComposeFilterString(new List<string> { "plist" }, "Plist");

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = openFileDialog.FileName;
                // An empty file name is ignored without a message.
                if(filePath != null && filePath != "")
                {
                    byte[] fileData;
                    try
                    {
                        // Any read error, such as a missing or locked file, shows the load-failure
                        // message and ends the import.
                        fileData = File.ReadAllBytes(filePath);
                    }
                    catch
                    {
                        MessageBox.Show(WindowsStrings.SelectedFileLoadFailure_Error_Info,
                                        WindowsStrings.SelectedFileLoadFailure_Error_Title,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        return;
                    }

                    if(fileData == null)
                    {
                        MessageBox.Show(WindowsStrings.SelectedFileLoadFailure_Error_Info,
                                        WindowsStrings.SelectedFileLoadFailure_Error_Title,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        return;
                    }

                    // Parsing and the dictionary check happen in SetValueToPlist.
                    // ValidateAndNotifyOfChange runs only on Success, and a key that is not a
                    // dictionary fails without a message.
                    var resultCode = Field.SetValueToPlist(fileData);
                    switch (resultCode)
                    {
                        case PreferenceKey.SetValueToPlistResultCodes.Success:
                            ValidateAndNotifyOfChange();
                            break;
                        case PreferenceKey.SetValueToPlistResultCodes.FailureKeyIsNotDictionary:
                            break;
                        case PreferenceKey.SetValueToPlistResultCodes.FailurePlistRootIsNotDictionary:
                            MessageBox.Show("The root element of the Plist is not a dictionary.",
                                            WindowsStrings.SelectedFileLoadFailure_Error_Title,
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Error);
                            break;
                        // An invalid file and any unlisted result code share the parse-failure
                        // message.
                        case PreferenceKey.SetValueToPlistResultCodes.FailurePlistInvalid:
                        default:
                            MessageBox.Show("Could not parse the Plist file correctly.",
                                            WindowsStrings.SelectedFileLoadFailure_Error_Title,
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Error);
                            break;

                    }
                }
            }
        }

        private void RemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            // Unsets the field and then validates it so the change is signalled.
            Field.Value = null;
            ValidateAndNotifyOfChange();
        }

        private void ExportButtonClicked(object sender, RoutedEventArgs e)
        {
            var fileDialog = new System.Windows.Forms.SaveFileDialog();
            fileDialog.DefaultExt = GlobalConstants.PlistFileExtention;
            // The suggested file name is the key's Title, or the localized untitled name when the
            // Title is null or empty.
            fileDialog.FileName = String.IsNullOrEmpty(Field.Prototype.Title) ? WindowsStrings.Untitled_FileSaving_Title : Field.Prototype.Title;
            fileDialog.ValidateNames = true;
            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // The name is turned into a Uri so that LocalPath gives the file-system path to write.
            // An empty name shows the bad-name error instead.
            Uri fileUri = null;
            if(fileDialog.FileName != "") {
                fileUri = new Uri(fileDialog.FileName);
            }
            if(fileUri == null) {
                MessageBox.Show(WindowsStrings.SaveFailedBadName_Error_Info,
                                WindowsStrings.SaveFailedBadName_Error_Title,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                return;
            }

            byte[] fileByteData = null;
            // ExportAsPlist fills fileByteData through ref and returns a code, and the bytes are
            // written only on Success.
            var resultCode = Field.ExportAsPlist(ref fileByteData);
            switch (resultCode)
            {
                case PreferenceKey.ExportAsPlistResult.Success:
                    try
                    {
                        File.WriteAllBytes(fileUri.LocalPath, fileByteData);
                    }
                    catch
                    {
                        // Write errors are caught and reported, and the export ends without
                        // retrying.
                        MessageBox.Show(WindowsStrings.SaveFailedUnknown_Error_Info,
                            WindowsStrings.SaveFailedUnknown_Error_Title,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        break;
                    }
                    break;
                // An unsupported kind or a key with no value ends the export without a message; an
                // unserializable value and any unlisted code show an error.
                case PreferenceKey.ExportAsPlistResult.FailureKeyIsUnsupportedKind:
                    break;
                case PreferenceKey.ExportAsPlistResult.FailureKeyIsUnserializeable:
                    MessageBox.Show("Could not save the dictionary as Plist.",
                                    WindowsStrings.SaveFailedUnknown_Error_Title,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    break;
                case PreferenceKey.ExportAsPlistResult.FailureKeyHasNoValueSet:
                    break;
                default:
                    MessageBox.Show(WindowsStrings.SaveFailedUnknown_Error_Info,
                        WindowsStrings.SaveFailedUnknown_Error_Title,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    break;
            }
        }
    }
}
