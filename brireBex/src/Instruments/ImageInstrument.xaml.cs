/*
 * Lets the user pick an image file by dialog or by dropping a single file, stores its raw bytes in
 * the bound PreferenceKey's Value and shows a preview. Each DataContext change moves the
 * PropertyChanged subscription from the old key to the new one, so outside changes to Value
 * refresh the buttons and preview. Bytes are stored only after Utilities.BitmapImageFromByteArray
 * turns them into a non-null image; read or decode failures show an alert and leave the value
 * unchanged. The drag handlers tint the well while a valid drop hovers and restore it on leave or
 * drop.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NORSANEX.ModernFileDialogs;
using DevKit;
using brireBex.Model;
using brireBex.Properties;

namespace brireBex.Instruments;

public partial class ImageInstrument:Instrument
{
	public ImageInstrument()
	{
		InitializeComponent();
		DataContextChanged += ImageInstrument_DataContextChanged;
	}

	/// <summary>
	/// Unsubscribing from the replaced key first keeps it from refreshing this control after it is
	/// no longer shown.
	/// </summary>
	private void ImageInstrument_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (e.OldValue is PreferenceKey oldPreferenceKey)
			oldPreferenceKey.PropertyChanged -= PreferenceKeyPropertyChanged;

		if (DataContext is not PreferenceKey preferenceKey)
			return;

		preferenceKey.PropertyChanged += PreferenceKeyPropertyChanged;

		// Needed because PropertyChanged only reports later edits; this syncs buttons and preview
		// with the value the new key already holds.
		RefreshDisplayBasedOnValue();
	}

	private void PreferenceKeyPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(PreferenceKey.Value))
			RefreshDisplayBasedOnValue();
	}

	private string ChooseButtonDefaultText = MainStrings.Choose000_UserAction;
	private string ChooseButtonReplaceText = MainStrings.Replace000_UserAction;

	/// <summary>
	/// The dialog allows one file; a cancelled dialog or an empty file name ends here without
	/// touching the value.
	/// </summary>
	private void ChooseButtonclicked(object sender, RoutedEventArgs e)
	{
		var openFileDialog = new OpenFileDialog
		{
			Multiselect = false
		};

		if (openFileDialog.ShowDialog() != true)
			return;

		var filePath = openFileDialog.FileName;

		if (filePath == null || filePath == "")
			return;

		HandleSelectedFile(filePath);
	}

	private void RemoveButtonClicked(object sender, RoutedEventArgs e)
	{
		if (DataContext is not PreferenceKey preferenceToUse)
			return;

		// Null sends RefreshDisplayBasedOnValue to its else branch: Remove is collapsed, the
		// Choose text is reset and the preview cleared.
		preferenceToUse.Value = null;
		RefreshDisplayBasedOnValue();
	}

	private void HandleSelectedFile(string filePath)
	{
		if (DataContext is not PreferenceKey preferenceToUse)
			return;

		byte[] result;
		try {
			result = File.ReadAllBytes(filePath);
		} catch (Exception)
		{
			ReportLoadingImageFailed();
			return;
		}

		// Decoding before assigning keeps bytes that are not an image out of the preference: for
		// example a readable text file decodes to null and raises the alert instead.
		var image = Utilities.BitmapImageFromByteArray(result);

		if (image == null)
		{
			ReportLoadingImageFailed();
			return;
		}

		preferenceToUse.Value = result;
		_ImageWellImage.Source = image;
	}

	/// <summary>
	/// Any non-null Value counts as present and shows Remove plus the replace text, but the preview
	/// is rebuilt only for a byte array; another non-null type keeps whatever Source was there.
	/// </summary>
	private void RefreshDisplayBasedOnValue()
	{
		if (DataContext is PreferenceKey preferenceToUse && preferenceToUse.Value != null)
		{
			_RemoveButton.Visibility = Visibility.Visible;
			_ChooseButton.Content = ChooseButtonReplaceText;

			if (preferenceToUse.Value is byte[] imageData)
				_ImageWellImage.Source = Utilities.BitmapImageFromByteArray(imageData);
		}
		else
		{
			_RemoveButton.Visibility = Visibility.Collapsed;
			_ChooseButton.Content = ChooseButtonDefaultText;
			_ImageWellImage.Source = null;
		}
	}

	private void ImageWellPreviewDragEnter(object sender, DragEventArgs e)
	{
		// Rejecting here marks the drag as not accepted and skips the highlight below.
		if (FileUriOrNullIfDragAndDropInvalid(sender, e) == null)
		{
			e.Effects = DragDropEffects.None;
			e.Handled = true;

			return;
		}

		_ImageWell.Background = SystemColors.GradientActiveCaptionBrush;
		_ImageWellImage.Opacity = 0.5;
	}

	/// <summary>
	/// DragOver is raised repeatedly while the pointer moves, so the rejection must be repeated or
	/// the effects would no longer be set to None.
	/// </summary>
	private void ImageWellPreviewDragOver(object sender, DragEventArgs e)
	{
		if (FileUriOrNullIfDragAndDropInvalid(sender, e) == null)
		{
			e.Effects = DragDropEffects.None;
			e.Handled = true;

			return;
		}
	}

	private void ImageWellDragLeave(object sender, DragEventArgs e)
	{
		_ImageWell.Background = SystemColors.ControlBrush;
		_ImageWellImage.Opacity = 1.0;
	}

	private void ImageWellDrop(object sender, DragEventArgs e)
	{
		// The highlight is reset before validation so the well returns to normal even when the
		// drop is then ignored.
		_ImageWell.Background = SystemColors.ControlBrush;
		_ImageWellImage.Opacity = 1.0;

		var fileUri = FileUriOrNullIfDragAndDropInvalid(sender, e);
		if (fileUri == null)
			return;

		HandleSelectedFile(fileUri.LocalPath);
	}

	/// <summary>
	/// Two or more paths return null; an empty list or a path Uri cannot parse throws inside the
	/// try and also returns null, so only one usable path gets through, later turned back into a
	/// path by LocalPath.
	/// </summary>
	private Uri? FileUriOrNullIfDragAndDropInvalid(object sender, DragEventArgs e)
	{
		if (!e.Data.GetDataPresent(DataFormats.FileDrop, true))
			return null;

		var files = e.Data.GetData(DataFormats.FileDrop) as string[];

		if (files.Length > 1)
			return null;

		try
		{
			return new Uri(files[0]);
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// Shows an information alert with a single OK reply, owned by the window that contains this
	/// control.
	/// </summary>
	public void ReportLoadingImageFailed()
	{
		DevKit.Alert.Box.Info(
			WindowsStrings.ImageFieldFailedLoadingImage_Error_Info,
			WindowsStrings.ImageFieldFailedLoadingImage_Error_Title,
			new[] { MainStrings.OK_UserReply },
			this.Window()
		);
	}
}
