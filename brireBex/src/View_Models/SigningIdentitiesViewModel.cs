/*
 * Builds the combo box items for signing identities and keeps the selection in step with one
 * descriptor-typed property of any INotifyPropertyChanged model, read and written through
 * reflection. Content is built once: a Do-not-sign item, a separator, the sorted installed
 * identities, and a placeholder when there are none. Setting Selected writes the descriptor to the
 * model. The model's PropertyChanged then updates the selection, raises Selected and removes
 * identities that are unavailable and not selected. Dispose detaches from the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using brireBex.Model;
using brireBex.Properties;
using brireBex.SigningAndEncryption;

namespace brireBex.View_Models
{
	public class SigningIdentitiesViewModel : INotifyPropertyChanged, IDisposable
	{
		private SigningIdentityComboBoxItem selected;
		private ObservableCollection<SigningIdentityComboBoxItem> content;
		public SigningIdentityComboBoxItem Selected
		{
			get => selected;
			// The setter only writes the model. The selected field changes later, when the model
			// reports the observed property. Choosing Do-not-sign writes a null descriptor, which
			// maps back to DoNotSignItem.
			set => SetModelValue(value.Descriptor);
		}
		public ObservableCollection<SigningIdentityComboBoxItem> Content => content;

		private readonly string observedPropertyName;
		public INotifyPropertyChanged Model { get; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Field initializers run before the constructor body, so this item already exists when
		/// GetContent inserts it at index 0.
		/// </summary>
		public SigningIdentityComboBoxItem DoNotSignItem = SigningIdentityComboBoxItem.NewDoNotSign();

		public SigningIdentitiesViewModel(INotifyPropertyChanged model, string observedPropertyName)
		{
			Model = model;
			this.observedPropertyName = observedPropertyName;
			content = GetContent();
			selected = GetExistingOrNewIdentityViewModelForDescriptor(GetModelValue());
			model.PropertyChanged += Model_PropertyChanged;
		}

		private SigningIdentityDescriptor GetModelValue()
		{
			// Returns null when the property does not exist or its value is not a descriptor.
			return Model.GetType().GetProperty(observedPropertyName)?.GetValue(Model) as SigningIdentityDescriptor;
		}

		private void SetModelValue(SigningIdentityDescriptor descriptor)
		{
			PropertyInfo property = Model.GetType().GetProperty(observedPropertyName);
			// Writes only when the property's type is exactly SigningIdentityDescriptor; otherwise
			// the assignment is silently ignored.
			if (property?.PropertyType == typeof(SigningIdentityDescriptor))
			{
				property.SetValue(Model, descriptor);
			}
		}

		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != observedPropertyName)
				return;
			selected = GetExistingOrNewIdentityViewModelForDescriptor(GetModelValue());
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
			// Remove unavailable identities unless the removal candidate is actually selected
			foreach (var removalCandidate in content.Where(
				removalCandidate => removalCandidate?.Kind == SigningIdentityComboBoxItem.ItemKind.Identity
									&& removalCandidate.NonAvailable
									&& removalCandidate != Selected).ToList())
			{
				// The candidates are copied with ToList before the loop, so removing from content
				// does not alter the sequence being enumerated.
				content.Remove(removalCandidate);
			}
		}

		private SigningIdentityComboBoxItem GetExistingOrNewIdentityViewModelForDescriptor(SigningIdentityDescriptor descriptor)
		{
			if (descriptor is null)
				return DoNotSignItem;
			// An unknown descriptor is appended at the end of content, flagged as unavailable if
			// it is not installed.
			SigningIdentityComboBoxItem existingViewModel = Content.OfType<SigningIdentityComboBoxItem>().FirstOrDefault(
				viewModel => viewModel.Descriptor == descriptor);
			if (existingViewModel != null)
				return existingViewModel;
			var newViewModel = new SigningIdentityComboBoxItem(descriptor) { NonAvailable = !descriptor.IsInstalled };
			content.Add(newViewModel);
			return newViewModel;
		}

		private ObservableCollection<SigningIdentityComboBoxItem> GetContent()
		{
			var items = SigningServices.AllSigningIdentityDescriptors()
				.Select(descriptor => new SigningIdentityComboBoxItem(descriptor)).ToList();
			// Identities sharing a common name are flagged so their display name adds a serial
			// number suffix.
			foreach (var groupedByDisplayName in items.GroupBy(item => item.ResolvedCommonName))
			{
				if (groupedByDisplayName.Count() <= 1)
					continue;
				foreach (var item in groupedByDisplayName)
					item.NonUniqueCommonName = true;
			}

			// Sorted by name case-insensitively, then newest expiry first; a missing expiry counts
			// as DateTime.MinValue and sorts last within its name.
			var sortedItems = items
				.OrderBy(item => item.ResolvedCommonName, StringComparer.CurrentCultureIgnoreCase)
				.ThenByDescending(item => item.Descriptor?.ExpiryDate ?? DateTime.MinValue).ToList();
			sortedItems.Insert(0, DoNotSignItem);
			sortedItems.Insert(1, SigningIdentityComboBoxItem.NewSeparator());
			// The placeholder is added only when no identities were found.
			if (items.Count == 0)
				sortedItems.Add(SigningIdentityComboBoxItem.NewNoIdentities());

			return new ObservableCollection<SigningIdentityComboBoxItem>(sortedItems);
		}

		public void Dispose()
		{
			Model.PropertyChanged -= Model_PropertyChanged;
		}
	}

	public class SigningIdentityComboBoxItem
	{
		public enum ItemKind
		{
			DoNotSign,
			Separator,
			Identity,
			NoIdentities
		}

		public SigningIdentityDescriptor Descriptor { get; }
		public ItemKind Kind { get; }
		public bool NonUniqueCommonName { get; set; }
		public bool NonAvailable { get; set; }
		public bool IsDoNotSign => Kind == ItemKind.DoNotSign;
		public bool IsNoIdentities => Kind == ItemKind.NoIdentities;
		public bool IsSelectable => Kind != ItemKind.Separator && Kind != ItemKind.NoIdentities;
		public bool IsVerified => Descriptor?.IsTrusted ?? false;

		/// <summary>
		/// An identity without a common name falls back to its serial string. Non-identity items
		/// have no descriptor and use their static display name.
		/// </summary>
		public string ResolvedCommonName => Descriptor is not null ? Descriptor.CommonName ?? GetSerialNumberString() : DisplayName;
		/// <summary>
		/// Added only for clashing names with a common name and a non-empty serial, giving for
		/// example " [13330]".
		/// </summary>
		public string SerialNumberSuffix => NonUniqueCommonName && Descriptor?.CommonName != null && GetSerialNumberString() is string serialNumberString && !string.IsNullOrEmpty(serialNumberString) ? " [" + serialNumberString + "]" : "";
		/// <summary>
		/// A not-installed status takes precedence over an expiry note.
		/// </summary>
		public string StatusSuffix => NonAvailable
			? " " + WindowsStrings.IdentityNotInstalled_SigningIdentityMenuItem_Label
			: Descriptor?.ExpiryDate is DateTime expiryDate && expiryDate < DateTime.Now
				? " expired " + expiryDate.ToString(@"d", CultureInfo.CurrentCulture)
				: "";
		public string DisplayName => Kind == ItemKind.Identity
			? $"{ResolvedCommonName}{SerialNumberSuffix}{StatusSuffix}"
			: staticDisplayName ?? "";
		public string ToolTip => Kind != ItemKind.Identity
			? null
			: Descriptor?.IsTrusted ?? false
				? "Verified certificate - full trust chain has been established"
				: NonAvailable
					? MainStrings.NotAvailable_SigningIdentityMenuItem_Tooltip
					: MainStrings.TrustedCertificate_SigningIdentityMenuItem_Tooltip;

		private string staticDisplayName;

		private SigningIdentityComboBoxItem(ItemKind kind)
		{
			Descriptor = null;
			Kind = kind;
		}

		public SigningIdentityComboBoxItem(SigningIdentityDescriptor certificateDescriptor)
		{
			Descriptor = certificateDescriptor;
			Kind = ItemKind.Identity;
		}

		public static SigningIdentityComboBoxItem NewDoNotSign()
		{
			return new SigningIdentityComboBoxItem(ItemKind.DoNotSign) { staticDisplayName = MainStrings.DoNotSign_SigningIdentitiesPopUp_Label };
		}

		public static SigningIdentityComboBoxItem NewNoIdentities()
		{
			return new SigningIdentityComboBoxItem(ItemKind.NoIdentities) { staticDisplayName = WindowsStrings.NoIdentities_SigningIdentitiesPopUp_Label };
		}

		public static SigningIdentityComboBoxItem NewSeparator()
		{
			return new SigningIdentityComboBoxItem(ItemKind.Separator);
		}

		/// <summary>
		/// Parses the hex serial into bytes and reverses them, then formats at most 8 bytes as a
		/// decimal integer and longer serials as space-separated hex pairs.
		/// </summary>
		public string GetSerialNumberString()
		{
			if (string.IsNullOrEmpty(Descriptor?.SerialNumber))
			{
				return "";
			}

			byte[] bytes = BytesFromHex(Descriptor.SerialNumber);
			if (bytes.Length == 0)
			{
				return "";
			}

			Array.Reverse(bytes);
			if (bytes.Length <= 8)
			{
				// Compact integer for short serials
				ulong value = 0;
				foreach (byte b in bytes)
				{
					// For example, "0x1234" gives bytes 12 and 34, reversed to 34 and 12, so value
					// becomes 0x3412, which is 13330.
					value = (value << 8) | b;
				}

				return value.ToString(CultureInfo.InvariantCulture);
			}

			var sb = new System.Text.StringBuilder(bytes.Length * 3);
			foreach (byte b in bytes)
			{
				if (sb.Length > 0)
				{
					sb.Append(' ');
				}

				sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Strips a 0x prefix and spaces, and left-pads odd lengths with a zero, so "abc" becomes
		/// "0abc" and yields the bytes 0A and BC.
		/// </summary>
		private static byte[] BytesFromHex(string hex)
		{
			if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			{
				hex = hex.Substring(2);
			}

			hex = hex.Replace(" ", "");
			if (hex.Length == 0)
			{
				return new byte[0];
			}

			if (hex.Length % 2 == 1)
			{
				hex = "0" + hex;
			}

			var result = new byte[hex.Length / 2];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}

			return result;
		}
	}
}
