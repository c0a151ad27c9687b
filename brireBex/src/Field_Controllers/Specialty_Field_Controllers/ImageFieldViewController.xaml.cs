/*
 * Edits an image-valued preference key, storing the raw file bytes in Field.Value and showing a
 * decoded preview. A file arrives either through the choose-button dialog or as a single dropped
 * file. Both routes end in HandleSelectedFile, which reads the bytes, checks that they decode,
 * then updates the value, the preview and the buttons before calling ValidateAndNotifyOfChange.
 * Which buttons show, and the choose button's caption, depend only on whether Field.Value is null.
 * A read or decode failure shows an information dialog and leaves the current value unchanged.
 */
using CydaTra.UICustom.DialogBox;
using brireBex.Model;
using brireBex.Model.Plist;
using brireBex.Prototype;
using System;
using System.Windows;
using System.Windows.Controls;
using brireBex.Properties;
using System.Drawing.Imaging;
using System.IO;

namespace brireBex.Field_Controllers.Specialty_Field_Controllers
{
    /// <summary>
    /// Interaction logic for ImageFieldViewController.xaml
    /// </summary>
    public partial class ImageFieldViewController : FieldViewController
    {
        public ImageFieldViewController(PreferenceKey field) : base(field)
        {
            InitializeComponent();
            // Only a byte array gets a preview. RefreshDisplayBasedOnValue still treats any
            // non-null value as data.
            var byteArrayValue = Field.Value as byte[];
            if (byteArrayValue != null)
            {
                ValidateAndNotifyOfChange();
                _ImageWellImage.Source = Utilities.BitmapImageFromByteArray(byteArrayValue);
            }
            RefreshDisplayBasedOnValue();
        }

        /// <summary>
        /// Choose-button captions for the empty state and the filled state.
        /// </summary>
        private string ChooseButtonDefaultText = MainStrings.Choose000_UserAction;
        private string ChooseButtonReplaceText = MainStrings.Replace000_UserAction;

        private void ChooseButtonclicked(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = false;
            // Only an OK result with a non-empty path is handled, so cancelling changes nothing.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePath = openFileDialog.FileName;
                if (filePath != null && filePath != "")
                {
                    HandleSelectedFile(filePath);
                }
            }
        }
        private void RemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            // The value and the preview are cleared together, and the buttons are refreshed before
            // listeners are notified.
            Field.Value = null;
            _ImageWellImage.Source = null;
            RefreshDisplayBasedOnValue();
            ValidateAndNotifyOfChange();
        }
        private void HandleSelectedFile(string filePath)
        {
            byte[] imageBytes;
            // Any read error, such as a missing file or denied access, is caught and reported
            // instead of propagating.
            try
            {
                imageBytes = File.ReadAllBytes(filePath);
            }
            catch
            {
                ReportLoadingImageFailed();
                return;
            }

            var bitmapImage = Utilities.BitmapImageFromByteArray(imageBytes);
            // A null bitmap counts as undecodable. The file is rejected before Field.Value is
            // touched, so a failed pick keeps the old image.
            if (bitmapImage == null)
            {
                ReportLoadingImageFailed();
                return;
            }

            // The value is set before validation so that ValidateAndNotifyOfChange sees the new
            // bytes.
            Field.Value = imageBytes;
            _ImageWellImage.Source = bitmapImage;
            SetToDisplayingData();
            ValidateAndNotifyOfChange();
        }

        private void SetToDisplayingNoData()
        {
            _RemoveButton.Visibility = Visibility.Collapsed;
            _ChooseButton.Content = ChooseButtonDefaultText;
        }
        private void SetToDisplayingData()
        {
            _RemoveButton.Visibility = Visibility.Visible;
            _ChooseButton.Content = ChooseButtonReplaceText;
        }
        private void RefreshDisplayBasedOnValue()
        {
            if (Field.Value == null)
            {
                SetToDisplayingNoData();
                return;
            }
            SetToDisplayingData();
            return;
        }

        private void ImageWellPreviewDragEnter(object sender, DragEventArgs e)
        {
            // Data that is not a single file shows no drop effect. Valid data highlights the well
            // and dims the current image until the drag leaves or drops.
            var fileUri = FileUriOrNullIfDragAndDropInvalid(sender, e);
            if (fileUri == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            _ImageWell.Background = SystemColors.GradientActiveCaptionBrush;
            _ImageWellImage.Opacity = 0.5;
        }

        private void ImageWellPreviewDragOver(object sender, DragEventArgs e)
        {
            // The check repeats on every DragOver so that invalid data keeps showing no drop
            // effect.
            var fileUri = FileUriOrNullIfDragAndDropInvalid(sender, e);
            if (fileUri == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
        }

        private void ImageWellDragLeave(object sender, DragEventArgs e)
        {
            _ImageWell.Background = SystemColors.ControlBrush;
            _ImageWellImage.Opacity = 1;
        }

        private void ImageWellDrop(object sender, DragEventArgs e)
        {
            // The highlight is reset first so it clears even when the drop is then rejected.
            _ImageWell.Background = SystemColors.ControlBrush;
            _ImageWellImage.Opacity = 1;

            var fileUri = FileUriOrNullIfDragAndDropInvalid(sender, e);
            if (fileUri == null)
            {
                return;
            }

            HandleSelectedFile(fileUri.LocalPath);
        }

        private Uri FileUriOrNullIfDragAndDropInvalid(object sender, DragEventArgs e)
        {
            // A Uri is made from a single path. More than one path gives null. An empty array or
            // an unparsable path throws inside the try and also gives null.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == false)
            {
                return null;
            }

            string[] filePaths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (filePaths.Length > 1)
            {
                return null;
            }
            try
            {
                return new Uri(filePaths[0]);
            }
            catch
            {
                return null;
            }
        }

        #region Class Methods

        public void ReportLoadingImageFailed()
        {
            // A modal information dialog with only an OK button, owned by this control's window.
            DialogBoxWindow dialog = new DialogBoxWindow(
                WindowsStrings.ImageFieldFailedLoadingImage_Error_Info,
                WindowsStrings.ImageFieldFailedLoadingImage_Error_Title,
                kind: CydaTra.UICustom.DialogBox.DialogKind.Information,
                buttonsKind: CydaTra.UICustom.DialogBox.DialogButtonsKind.OK,
                parentWindow: this.Window()
            );
            dialog.ShowDialog();
        }

        #endregion
    }
}
