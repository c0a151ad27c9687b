/*
 * Provides the buttons of an instrument that edits a dictionary-valued PreferenceKey, taken from
 * DataContext, by importing a plist file, exporting the value to one, or detaching the field.
 * Files are chosen with Windows Forms dialogs and read or written as raw bytes. Parsing and
 * serialising are left to the field's SetValueToPlist and ExportAsPlist, whose result codes decide
 * which error message, if any, is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using brireBex.Model;
using brireBex.Settings_Objects;
using brireBex.Properties;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace brireBex.Instruments
{
    /// <summary>
    /// CustomDictionaryInstrument.xaml の相互作用ロジック
    /// </summary>
    public partial class CustomDictionaryInstrument : Instrument
    {
        public CustomDictionaryInstrument()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing without a PreferenceKey in DataContext. The dialog filter is built from the
        /// single "plist" extension, and an empty or cancelled selection changes nothing.
        /// </summary>
        void ChooseButtonclicked(object sender, RoutedEventArgs e)
        {
            PreferenceKey field = DataContext as PreferenceKey;
            if (null == field)
            {
                return;
            }

            System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();
            openFileDlg.Multiselect = false;

            List<string> restrictedFileExtentions = new List<string>(new string[] { "plist" });
            openFileDlg.Filter = Utilities.ComposeFilterString(restrictedFileExtentions, "Plist");

            if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = openFileDlg.FileName;

                if (null != path && "" != path)
                {
                    byte[] data;
                    // Any read exception is reported with the same load-failure message as null
                    // data, then the handler returns.
                    try
                    {
                        data = System.IO.File.ReadAllBytes(path);
                    }
                    catch
                    {
                        MessageBox.Show(WindowsStrings.SelectedFileLoadFailure_Error_Info, WindowsStrings.SelectedFileLoadFailure_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    if (null == data)
                    {
                        MessageBox.Show(WindowsStrings.SelectedFileLoadFailure_Error_Info, WindowsStrings.SelectedFileLoadFailure_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Success is silent. A non-dictionary root gets its own message, a
                    // non-dictionary key shows nothing, and an invalid plist or any unlisted code
                    // shows the parse-failure message.
                    switch (field.SetValueToPlist(data))
                    {
                        case PreferenceKey.SetValueToPlistResultCodes.Success:
                            break;

                        case PreferenceKey.SetValueToPlistResultCodes.FailurePlistRootIsNotDictionary:
                            MessageBox.Show("The root element of the Plist is not a dictionary.", WindowsStrings.SelectedFileLoadFailure_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            break;

                        case PreferenceKey.SetValueToPlistResultCodes.FailureKeyIsNotDictionary:
                            break;

                        case PreferenceKey.SetValueToPlistResultCodes.FailurePlistInvalid:
                        default:
                            MessageBox.Show("Could not parse the Plist file correctly.", WindowsStrings.SelectedFileLoadFailure_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                            break;
                    }
                }
            }
        }

		void RemoveButtonClicked(object sender, RoutedEventArgs e)
		{
            // Setting DataContext locally to null stops it from inheriting one, so the choose and
            // export handlers return early until a context is assigned again.
            DataContext = null;
		}

		void ExportButtonClicked(object sender, RoutedEventArgs e)
        {
            PreferenceKey field = DataContext as PreferenceKey;
            if (null == field)
            {
                return;
            }

            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.DefaultExt = NORSANEX.Manifests.GlobalConstants.PlistFileExtention;
            // The suggested file name is the field's title, or the localised "untitled" text when
            // the title is null or empty.
            dialog.FileName = String.IsNullOrEmpty(field.Prototype.Title) ? WindowsStrings.Untitled_FileSaving_Title : field.Prototype.Title;
            dialog.ValidateNames = true;

            switch (dialog.ShowDialog())
            {
                case System.Windows.Forms.DialogResult.OK:
                    break;

                default:
                    return;
            }

            // The path goes through a Uri so that LocalPath gives the file-system path to write.
            Uri preferableURL = ("" != dialog.FileName) ? new Uri(dialog.FileName) : null;
            if (null == preferableURL)
            {
                MessageBox.Show(WindowsStrings.SaveFailedBadName_Error_Info, WindowsStrings.SaveFailedBadName_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            byte[] data = null;
            // ExportAsPlist fills data through the ref argument, and the bytes are written only on
            // success. Unsupported-kind and no-value failures are silent, an unserialisable key
            // gets its own message, and any other code gets the generic save-failure message.
            switch (field.ExportAsPlist(ref data))
            {
                case PreferenceKey.ExportAsPlistResult.Success:
                    try
                    {
                        System.IO.File.WriteAllBytes(preferableURL.LocalPath, data);
                    }
                    catch
                    {
                        MessageBox.Show(WindowsStrings.SaveFailedUnknown_Error_Info, WindowsStrings.SaveFailedUnknown_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;

                case PreferenceKey.ExportAsPlistResult.FailureKeyIsUnsupportedKind:
                    break;

                case PreferenceKey.ExportAsPlistResult.FailureKeyIsUnserializeable:
                    MessageBox.Show("Could not save the dictionary as Plist.", WindowsStrings.SaveFailedUnknown_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;

                case PreferenceKey.ExportAsPlistResult.FailureKeyHasNoValueSet:
                    break;

                default:
                    MessageBox.Show(WindowsStrings.SaveFailedUnknown_Error_Info, WindowsStrings.SaveFailedUnknown_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }
    }
}
