/*
 * Lets the user attach a file's raw bytes as a preference value, or remove them. The choose
 * handler opens a single-file dialog, filtered by the prototype's extensions when it has any. It
 * checks file signatures when the prototype lists them, reads the whole file into Field.Value, and
 * shows the file's name and shell icon. Two helpers switch between the data and no-data layouts
 * and swap the choose button's caption. The constructor picks a layout from the current value, and
 * for existing bytes it shows their size because no file name is stored.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.IO;

using brireBex.Compatibility_Helpers;
using brireBex.Model;
using brireBex.Properties;
using brireBex.View_Controllers.Value_Converters;

using NORSANEX.Helpers;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace brireBex.Field_Controllers
{
	/// <summary>
	/// Interaction logic for DataFieldViewController.xaml
	/// </summary>
	public partial class DataFieldViewController: FieldViewController
	{
		/// <summary>
		/// These two captions are swapped by SetToDisplayingNoData and SetToDisplayingData.
		/// </summary>
		private string ChooseButtonDefaultText = MainStrings.Choose000_UserAction;
		private string ChooseButtonReplaceText = MainStrings.Replace000_UserAction;

		public DataFieldViewController(PreferenceKey field)
			: base(field)
		{
			InitializeComponent();

			// A null value and any value that is not a byte array both get the empty layout.
			if (Field.Value == null)
			{
				SetToDisplayingNoData();
			}
			else if (Field.Value is byte[] dataValue)
			{
				// Stored bytes carry no path, so the icon is looked up by extension instead; a
				// null image hides the icon.
				ImageSource icoImageSource = FS.IconForFileExtension("", FS.ShellIconSize.Large, 128).ConvertToImageSource();

				if (icoImageSource != null)
				{
					_FileIcon.Source = icoImageSource;
				}
				else
				{
					_FileIcon.Visibility = Visibility.Collapsed;
				}

				// The label shows the formatted byte count where a chosen file would show its
				// name.
				string byteSize = Utilities.BytesCountFormat(dataValue.Count());
				
				_FileNameLabel.Text = string.Format(MainStrings.Size_DataField_Info, byteSize);

				SetToDisplayingData();
			}
			else
			{
				SetToDisplayingNoData();
			}
		}

		private void ChooseButtonclicked(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog()
			{
				Multiselect = false
			};

			// A null extension list leaves the dialog unfiltered.
			var allowedFileExtensions = Field.Prototype.AllowedFileExtensions;
			if (allowedFileExtensions != null)
			{
				var filter = Utilities.ComposeFilterString(allowedFileExtensions);
				dialog.Filter = filter;
			}

			DialogResult fileSelected = dialog.ShowDialog();
			if (fileSelected == DialogResult.OK)
			{
				string? fileURLString = dialog.FileName;
				if (fileURLString != null && !fileURLString.Equals(""))
				{
					// The signature check runs only when the prototype lists signatures; a file
					// that fails it shows an error and leaves Field.Value untouched.
					var allowedDataSignatures = Field.Prototype.AllowedDataSignatures;
					if (allowedDataSignatures != null)
					{
						//This might be important to ensure the user doesn't put in something incompatible.

						Uri? fileURI = new Uri(fileURLString);
						if (fileURI != null)
						{
							bool meetsSignatureRequirement = Utilities.IsFileHavingAnySignature(fileURI, allowedDataSignatures);
							if (meetsSignatureRequirement == false || fileURI == null)
							{
								System.Windows.MessageBox.Show(MainStrings.FileIncompatible_Error_Info, MainStrings.FileIncompatible_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
								return;
							}
						}
					}

					// A read exception and a null result both show the same load-failure message
					// and return before the value changes.
					byte[]? newData = null;
					try
					{
						newData = File.ReadAllBytes(fileURLString);
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show(WindowsStrings.SelectedFileLoadFailure_Error_Info, WindowsStrings.SelectedFileLoadFailure_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
						
						return;
					}
					if (newData == null)
					{
						System.Windows.MessageBox.Show(WindowsStrings.SelectedFileLoadFailure_Error_Info, WindowsStrings.SelectedFileLoadFailure_Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					// The value is stored before validation runs, so ValidateAndNotifyOfChange
					// sees the new bytes.
					Field.Value = newData;

					_FileNameLabel.Text = Path.GetFileName(fileURLString);
					
					ImageSource icoImageSource = FS.IconForPath(fileURLString, FS.ShellIconSize.Large, 128).ConvertToImageSource();

					if (icoImageSource != null)
					{
						_FileIcon.Source = icoImageSource;
					}
					else
					{
						_FileIcon.Visibility = Visibility.Collapsed;
					}

					SetToDisplayingData();
					this.ValidateAndNotifyOfChange();
				}
			}
		}
		/// <summary>
		/// Setting null returns the field to the state that the constructor also shows as no data.
		/// </summary>
		private void RemoveButtonClicked(object sender, RoutedEventArgs e)
		{
			Field.Value = null;
			SetToDisplayingNoData();
			this.ValidateAndNotifyOfChange();
		}

			/// <summary>
			/// Hides the icon, the name label and the remove button, and restores the default
			/// choose caption.
			/// </summary>
			private void SetToDisplayingNoData()
			{
				_FileIcon.Visibility = Visibility.Collapsed;
				_FileNameLabel.Visibility = Visibility.Collapsed;
				_RemoveButton.Visibility = Visibility.Collapsed;
				_ChooseButton.Content = ChooseButtonDefaultText;
			}
			private void SetToDisplayingData()
			{
				_FileIcon.Visibility = Visibility.Visible;
				_FileNameLabel.Visibility = Visibility.Visible;
				_RemoveButton.Visibility = Visibility.Visible;
				_ChooseButton.Content = ChooseButtonReplaceText;
			}
	}
}
