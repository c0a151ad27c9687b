/*
 * Builds read-only display data for the info panel from either a preference key or a whole domain.
 * Each constructor copies plain fields and calls static helpers that turn prototype data into
 * display text: a kind name, a code-styled default value, a joined list of allowed values, a
 * requirement label and a shared-device behaviour string. The domain constructor never sets Type,
 * DefaultValue, AllowedValues or Presence, so they stay null for a domain.
 */
using System;
using System.Collections.Generic;
using NORSANEX.AttributedString;
using NORSANEX.Manifests;
using brireBex.AvailabilityTable;
using brireBex.Extensions;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.View_Controllers.Value_Converters;
using PreferenceKey = brireBex.Model.PreferenceKey;

namespace brireBex.InfoPanel
{
	public class InfoPanelViewModel
	{
		public string Title { get; }
		public string Name { get; }
		public string? Type { get; }
		public string? DescriptionText { get; }
		public AttributedString? DefaultValue { get; private set; }
		public AttributedString? AllowedValues { get; }
		public string? Presence { get; }
		public List<AvailabilityItem>? AvailabilityTable { get; }
		public string? Note { get; }
		public Uri? DocumentationUri { get; }
		public string? SharedIPadBehavior { get; }
		public SupportedOSes? SupportedOSes { get; }

		// PreferenceKey
		public InfoPanelViewModel(
			PreferenceKey preferenceKey)
		{
			Title = preferenceKey.Prototype.Title;
			Name = preferenceKey.Prototype.Name;
			Type = InfoPanelViewModel.GetPFMKeyKindString(preferenceKey.Prototype.Kind);
			DescriptionText = preferenceKey.Prototype.DescriptionLine;
			DefaultValue = InfoPanelViewModel.GetDefaultValueAsString(preferenceKey.Prototype);
			AllowedValues = InfoPanelViewModel.GetAllowedValueAttributedString(preferenceKey.Prototype);
			Presence = InfoPanelViewModel.RequirementString(preferenceKey.RequirementType);
			DocumentationUri = preferenceKey.Prototype.DocumentationUri;

			// AvailabilityTable, SharedIPadBehavior and SupportedOSes are set only when the
			// prototype declares supported OSes; otherwise they stay null.
			if (preferenceKey.Prototype.SupportedOSes is SupportedOSes supportedOSes)
			{
				AvailabilityTable = AvailabilityItem.GetAvailabilityItemsForPreferenceKey(supportedOSes);
				SharedIPadBehavior = GetSharedIPadBehaviorString(supportedOSes);
				SupportedOSes = supportedOSes;
			}

			if (preferenceKey.Prototype.Note is string note)
			{
				Note = string.Format(brireBex.Properties.MainStrings.CommunityNote_StringToCommunityNoteValueTransformer_Label, note);
			}
		}

		// Domain
		public InfoPanelViewModel(
			PFMDomain domain)
		{
			Title = domain.Title;
			Name = domain.DomainString;
			DescriptionText = domain.Descriptionline;
			AvailabilityTable = AvailabilityItem.GetAvailabilityItemsForDomain(domain);
			DocumentationUri = domain.DocumentationUri;
			// Unlike the key constructor, this passes a possibly null SupportedOSes straight in;
			// GetSharedIPadBehaviorString returns null in that case.
			SharedIPadBehavior = GetSharedIPadBehaviorString(domain.SupportedOSes);

			if (domain.SupportedOSes is SupportedOSes supportedOSes)
			{
				SupportedOSes = supportedOSes;
			}

			if (domain.Note is string note)
			{
				Note = string.Format(brireBex.Properties.MainStrings.CommunityNote_StringToCommunityNoteValueTransformer_Label, note);
			}
		}

		/// <summary>
		/// A kind not matched by a named arm falls to the discard and returns null, leaving Type
		/// empty.
		/// </summary>
		private static string? GetPFMKeyKindString(PFMKeyPrototype.Kinds kind)
		{
			return kind switch
			{
				PFMKeyPrototype.Kinds.dictionary => "dictionary",
				PFMKeyPrototype.Kinds.boolean => "boolean",
				PFMKeyPrototype.Kinds.integer => "integer",
				PFMKeyPrototype.Kinds.real => "real",
				PFMKeyPrototype.Kinds.@string => "string",
				PFMKeyPrototype.Kinds.data => "data",
				PFMKeyPrototype.Kinds.date => "date",
				PFMKeyPrototype.Kinds.array => "array",
				_ => null,
			};
		}

		/// <summary>
		/// One shared attribute set that marks values in code text style; every default and
		/// allowed-value label below uses this same dictionary instance.
		/// </summary>
		internal static Dictionary<NORSANEX.AttributedString.Attribute, object> codeAttributes = new Dictionary<NORSANEX.AttributedString.Attribute, object>() {
			{ NORSANEX.AttributedString.Attribute.TextStyle, NORSANEX.AttributedString.Attribute.TextStyles.Code },
		};

		/// <summary>
		/// Only boolean, integer, real and string kinds produce text, and only when the stored
		/// default has the matching runtime type (bool, long, double or string). For example, an
		/// integer default of 5L gives a code-styled "5", while an int-typed default or a date kind
		/// returns null.
		/// </summary>
		private static AttributedString? GetDefaultValueAsString(PFMKeyPrototype prototype)
		{
			if (prototype.DefaultValue == null)
			{
				return null;
			}

			switch (prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.boolean:
				{
					if (prototype.DefaultValue is bool k)
					{
						var text = BooleanToStringConverter.Convert(k);
						return new AttributedString(text, codeAttributes);
					}
					break;
				}
				case PFMKeyPrototype.Kinds.integer:
				{
					if (prototype.DefaultValue is long k)
					{
						return new AttributedString(k.ToString(), codeAttributes);
					}
					break;
				}
				case PFMKeyPrototype.Kinds.real:
				{
					if (prototype.DefaultValue is double k)
					{
						return new AttributedString(k.ToString(), codeAttributes);
					}
					break;
				}
				case PFMKeyPrototype.Kinds.@string:
				{
					if (prototype.DefaultValue is string k)
					{
						return new AttributedString(k, codeAttributes);
					}

					break;
				}
			}

			return null;
		}

		private static AttributedString? GetAllowedValueAttributedString(PFMKeyPrototype prototype)
		{
			// The first switch limits allowed values to the four scalar kinds; any other kind
			// returns null before the range list is read.
			var knownKey = false;

			switch (prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.boolean:
				case PFMKeyPrototype.Kinds.integer:
				case PFMKeyPrototype.Kinds.real:
				case PFMKeyPrototype.Kinds.@string:
				{
					knownKey = true;
					break;
				}
			}

			if (knownKey == false)
			{
				return null;
			}

			var rangeList = prototype.RangeList;
			if (rangeList == null)
			{
				return null;
			}

			List<AttributedString> allowedValues = new List<AttributedString>();
			// An entry is turned into text only if its runtime type matches the key kind.
			// Mismatched entries are skipped with continue rather than failing the whole list.
			foreach (var value in rangeList)
			{
				string? stringValue;
				switch (prototype.Kind)
				{
					case PFMKeyPrototype.Kinds.boolean:
					{
						if (value is bool k)
						{
							stringValue = BooleanToStringConverter.Convert(k);
						}
						else
						{
							continue;
						}

						break;
					}
					case PFMKeyPrototype.Kinds.integer:
					{
						if (value is long k)
						{
							stringValue = k.ToString();
						}
						else
						{
							continue;
						}

						break;
					}
					case PFMKeyPrototype.Kinds.real:
					{
						if (value is double k)
						{
							stringValue = k.ToString();
						}
						else
						{
							continue;
						}

						break;
					}
					case PFMKeyPrototype.Kinds.@string:
					{
						if (value is string k)
						{
							stringValue = k;
						}
						else
						{
							continue;
						}

						break;
					}
					default:
						continue;
				}

				var valueLabel = new AttributedString(stringValue, codeAttributes);

				// The pretty range list is keyed by the value's string form. For integer 1 with a
				// pretty entry "Low", the line becomes "Low (1)" with the 1 code-styled. A missing
				// or non-string entry leaves just the code-styled value.
				var prettyRangeList = prototype.PrettyRangeList;
				if (prettyRangeList != null && prettyRangeList.TryGetValue(stringValue, out var prettyRange))
				{
					if (prettyRange is string f)
					{
						var line = new AttributedString(f);
						line.Append(" (");
						line.Append(valueLabel);
						line.Append(")");
						allowedValues.Add(line);
						continue;
					}
				}

				allowedValues.Add(valueLabel);
			}

			// An empty result, such as when every entry had the wrong type, returns null instead
			// of a lone period.
			if (allowedValues.Count == 0)
			{
				return null;
			}

			// The pieces are joined with the localized "and" term, and a period ends the sentence.
			var joined = allowedValues.OxfordCommaJoin(brireBex.Properties.MainStrings.And_OxfordCommaTermSeries_label);

			joined.Append(".");

			return joined;
		}

		private static string? GetSharedIPadBehaviorString(SupportedOSes? supportedOSes)
		{
			if (supportedOSes?[SupportedOSes.Models.iOS] is SupportedOS supportedOS)
			{
				if (supportedOS.SharedIPad is SharedIPad sharedIPad)
				{
					return GetSharedIPadStringRepresentation(sharedIPad);
				}
			}

			return null;
		}

		private static string? GetSharedIPadStringRepresentation(SharedIPad sharedIPad)
		{
			// Without a mode display name nothing is returned, whatever the channel flags are.
			var mode = sharedIPad.Mode?.DisplayName();
			if (mode == null)
			{
				return null;
			}

			// Missing channel flags count as false. With DeviceChannel true and UserChannel null
			// the result is the mode plus the device-only fragment; with both flags false or
			// absent it is the mode alone.
			var deviceChannel = sharedIPad.DeviceChannel.GetValueOrDefault();
			var userChannel = sharedIPad.UserChannel.GetValueOrDefault();

			if (deviceChannel && userChannel)
			{
				return mode + brireBex.Properties.MainStrings.SharedIPadDeviceAndUser_InfoPanelViewModel_fragment;
			}
			if (deviceChannel && !userChannel)
			{
				return mode + brireBex.Properties.MainStrings.SharedIPadDeviceonly_InfoPanelViewModel_fragment;
			}
			if (!deviceChannel && userChannel)
			{
				return mode + brireBex.Properties.MainStrings.SharedIPadUserOnly_InfoPanelViewModel_fragment;
			}
			return mode;
		}

		/// <summary>
		/// Fixed maps to required and Conditional to conditionally required; any other requirement
		/// type falls to the optional label.
		/// </summary>
		private static string RequirementString(PreferenceKey.RequirementTypes requirementType)
		{
			switch (requirementType)
			{
				case PreferenceKey.RequirementTypes.Fixed: return brireBex.Properties.MainStrings.Required_InfoPanelViewModel_info;
				case PreferenceKey.RequirementTypes.Conditional: return brireBex.Properties.MainStrings.ConditionallyRequired_InfoPanelViewModel_info;
				default: return brireBex.Properties.MainStrings.Optional_InfoPanelViewModel_info;
			}
		}
	}
}
