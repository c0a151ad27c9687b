/*
 * Converts a third-party payload manifest, held as nested dictionaries and lists, into the cydatra
 * key scheme. ContainsThirdPartyExtendedMarkers detects the format by looking for marker keys at
 * the top level and, recursively, under pfm_subkeys. ConvertToCydaTra makes one pass over the
 * top-level keys, renaming known keys, keeping Apple vocabulary keys and recording the platform
 * list. It then handles pfm_subkeys: entries carrying segments become groups, and the rest go to
 * ConvertSubkeys with that platform list, or with all platforms if none was found. ConvertSubkeys
 * rebuilds each entry and recurses into nested pfm_subkeys, passing the same platform settings
 * down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brireBex;
using brireBex.Settings_Objects;
using Settings_Objects = brireBex.Settings_Objects;

namespace NORSANEX.Manifests
{
	public static class ThirdPartyManifest
	{
		/// <summary>
		/// Keys are matched exactly and case-sensitively, because the set uses the default string
		/// comparer.
		/// </summary>
		private static readonly HashSet<string> ThirdPartyExtendedMarkers = new HashSet<string>
		{
			"pfm_unique", "pfm_icon", "pfm_platforms", "pfm_n_platforms", "pfm_supervised", "pfm_segments", "pfm_range_list_titles",
			"pfm_excluded", "pfm_allowed_file_types", "pfm_description_reference", "pfm_value_placeholder", "pfm_type_input",
			"pfm_macos_min", "pfm_macos_deprecated", "pfm_macos_max", "pfm_ios_min", "pfm_ios_deprecated", "pfm_ios_max",
			"pfm_tvos_min", "pfm_tvos_deprecated", "pfm_tvos_max"
		};

		/// <summary>
		/// True when the manifest or any of its subkeys holds a key of the third-party format that
		/// ConvertToCydaTra renames.
		/// </summary>
		public static bool ContainsThirdPartyExtendedMarkers(Dictionary<string, object> manifest)
		{
			// The check short-circuits on the first hit. It only descends when pfm_subkeys is a
			// List<object>, and it skips list items that are not dictionaries.
			return manifest.Keys.Any(ThirdPartyExtendedMarkers.Contains)
				|| (manifest.TryGetValue("pfm_subkeys", out object subkeys) && subkeys is List<object> subkeysList
					&& subkeysList.OfType<Dictionary<string, object>>().Any(ContainsThirdPartyExtendedMarkers));
		}

		/// <summary>
		/// Builds a new dictionary rather than editing the input. A top-level key survives only if
		/// it is one of the renamed keys in the switch or appears in
		/// GlobalConstants.ApplePFMPayloadVocabulary; all other keys are dropped.
		/// </summary>
		public static Dictionary<string, object> ConvertToCydaTra(Dictionary<string, object> manifest)
		{
			// Create a mutable copy that we will finish with
			Dictionary<string, object> convertedManifest = new Dictionary<string, object>();

			// We need some data from when the subkeys are processed, but we can't rely
			// on the order of the keys in the manifest (some versions are out of order,
			// require a second pass).
			Settings_Objects.CascadingManifestSettings? cascadingManifestSettings = null;

			// Iterate all key/value pairs
			foreach (KeyValuePair<string, object> entry in manifest)
			{
				string key = entry.Key;
				object value = entry.Value;

				// Process key+value
				switch (key)
				{
					case "pfm_unique":
						convertedManifest["pfm_cydatra_single_payload"] = value;
						break;
					case "pfm_icon":
						convertedManifest["pfm_cydatra_icon"] = value;
						break;
					case "pfm_platforms":
						convertedManifest["pfm_cydatra_platforms"] = value;
						// The raw value is still copied unchanged above; the settings get a
						// lowercased copy with non-strings dropped, so ["macOS", "iOS", 3] gives
						// {"macos", "ios"}. A non-list value leaves the settings null, and the
						// all-platforms default applies later.
						if (value is List<object> list_platforms)
						{
							HashSet<string> valueStrings = new HashSet<string>(
								list_platforms
								.OfType<string>()
								.Select(valueString => valueString.ToLower()));

							cascadingManifestSettings = new Settings_Objects.CascadingManifestSettings
							{
								supportedPlatforms = valueStrings
							};
						}
						break;
					case "pfm_macos_min":
						convertedManifest["pfm_cydatra_macos_introduction"] = value;
						break;
					case "pfm_macos_deprecated":
						convertedManifest["pfm_cydatra_macos_deprecation"] = value;
						break;
					case "pfm_macos_max":
						convertedManifest["pfm_cydatra_macos_removal"] = value;
						break;
					case "pfm_ios_min":
						convertedManifest["pfm_cydatra_ios_introduction"] = value;
						break;
					case "pfm_ios_deprecated":
						convertedManifest["pfm_cydatra_ios_deprecation"] = value;
						break;
					case "pfm_ios_max":
						convertedManifest["pfm_cydatra_ios_removal"] = value;
						break;
					case "pfm_tvos_min":
						convertedManifest["pfm_cydatra_tvos_introduction"] = value;
						break;
					case "pfm_tvos_deprecated":
						convertedManifest["pfm_cydatra_tvos_deprecation"] = value;
						break;
					case "pfm_tvos_max":
						convertedManifest["pfm_cydatra_tvos_removal"] = value;
						break;
					case "pfm_supervised":
						convertedManifest["pfm_cydatra_supervision_required"] = value;
						break;
					// Subkeys are deferred until after the loop because dictionary enumeration
					// order does not guarantee that pfm_platforms is seen first, and
					// ConvertSubkeys needs the platform settings.
					case "pfm_subkeys":
						// Ignore, will process below (order matters)
						break;
					default:
						// Unrenamed keys outside the payload vocabulary are discarded, including
						// pfm_segments and pfm_range_list_titles at this level.
						if (GlobalConstants.ApplePFMPayloadVocabulary.Contains(key))
						{
							convertedManifest[key] = value;
						}
						break;
				}
			}

			// Convert subkeys, passing data from the above processing
			if (manifest.TryGetValue("pfm_subkeys", out object subkeysObject)
				&& subkeysObject is List<object> subkeys)
			{
				// Mutable, makes it easy to update nested values
				List<object> convertedSubkeys = subkeys.ToList<object>();

				// Process payload-level groups ("segment" in Apple lingo)
				Dictionary<string, object> groups = new Dictionary<string, object>();
				// Collects titles across all segment entries, keeping first-seen order and
				// skipping duplicates and non-strings.
				List<object> groupTitlesOrder = new List<object>();
				foreach (object subkeysEntry in subkeys)
				{
					// An entry becomes a group only when pfm_segments is a dictionary and
					// pfm_range_list_titles is a list. Otherwise it stays in the subkeys and is
					// converted normally.
					if (subkeysEntry is Dictionary<string, object> entry
						&& entry.TryGetValue("pfm_segments", out object segmentsMapObject)
						&& segmentsMapObject is Dictionary<string, object> segmentsMap
						&& entry.TryGetValue("pfm_range_list_titles", out object orderedRangeListTitlesObject)
						&& orderedRangeListTitlesObject is List<object> orderedRangeListTitles)
					{
						// Create new group order
						foreach (object titleObject in orderedRangeListTitles)
						{
							if (titleObject is string title && !groupTitlesOrder.Contains(title))
							{
								groupTitlesOrder.Add(title);
							}
						}

						// Iterate segments (range list values + payload keys)
						foreach (KeyValuePair<string, object> segmentsEntry in segmentsMap)
						{
							string rangeListValue = segmentsEntry.Key;
							if (rangeListValue == null)
							{
								continue;
							}

							// Key lists for the same range value are merged across entries, so
							// {"General": ["A", "B"]} and {"General": ["C"]} give
							// groups["General"] = ["A", "B", "C"]. Non-string keys and non-list
							// values are dropped.
							if (segmentsEntry.Value is List<object> entryGroupKeys)
							{
								// Find/create group to insert into
								List<object> groupKeys;
								if (groups.ContainsKey(rangeListValue))
								{
									// The cast holds because the only values stored in groups are
									// the lists created just below.
									groupKeys = (List<object>)groups[rangeListValue];
								}
								else
								{
									groupKeys = new List<object>();
									groups[rangeListValue] = groupKeys;
								}

								// Insert keys
								groupKeys.AddRange(entryGroupKeys.OfType<string>());
							}
						}

						// Subkeys entry will be replaced by group
						convertedSubkeys.Remove(subkeysEntry);
					}
				}

				// The group order is written only when at least one group exists, even if titles
				// were collected.
				if (groups.Count() > 0)
				{
					convertedManifest["pfm_cydatra_groups"] = groups;
					if (groupTitlesOrder.Count() > 0)
					{
						convertedManifest["pfm_cydatra_groups_order"] = groupTitlesOrder;
					}
				}

				// Process subkeys
				convertedManifest["pfm_subkeys"] = ConvertSubkeys(convertedSubkeys, cascadingManifestSettings ?? Settings_Objects.CascadingManifestSettings.NewWithAllPlatforms());
			}

			// Done
			return convertedManifest;
		}

		/// <summary>
		/// Items in the list that are not dictionaries are dropped. Each dictionary is rebuilt key
		/// by key, and keys not handled by the switch survive only if they are in
		/// GlobalConstants.ApplePFMKeyVocabulary.
		/// </summary>
		internal static List<object> ConvertSubkeys(List<object> subkeys, Settings_Objects.CascadingManifestSettings cascadingManifestSettings)
		{
			// Create mutable copy that we will finish with
			List<object> convertedSubkeys = new List<object>();

			// Iterate all entries
			foreach (object subkeyEntry in subkeys)
			{
				if (subkeyEntry is Dictionary<string, object> subkeyEntryDictionary)
				{
					// Create a mutable copy that we will finish with
					Dictionary<string, object> convertedSubkeyEntryDictionary = new Dictionary<string, object>();

					// Iterate all key/value pairs
					foreach (KeyValuePair<string, object> entry in subkeyEntryDictionary)
					{
						string key = entry.Key;
						switch (key)
						{
							case "pfm_allowed_file_types":
								if (entry.Value is List<object> allowedFileTypes)
								{
									// Keeps only entries without a dot, so ["pdf", "public.data"]
									// becomes ["pdf"]. The key is written only if something
									// remains.
									List<string> allowedFileExtensions
										= allowedFileTypes
										.OfType<string>()
										.Where(allowedFileType => allowedFileType.Contains(".") == false)
										.ToList();
									if (allowedFileExtensions.Count() > 0)
									{
										convertedSubkeyEntryDictionary["pfm_cydatra_allowed_file_extensions"] = allowedFileExtensions;
									}
								}
								break;
							case "pfm_description_reference":
								// The reference serves only as a fallback; an existing
								// pfm_description is left for the default branch to carry over.
								if (!subkeyEntryDictionary.ContainsKey("pfm_description"))
								{
									convertedSubkeyEntryDictionary["pfm_description"] = entry.Value;
								}
								break;
							case "pfm_excluded":
								// Non-boolean values are dropped rather than converted.
								if (entry.Value is bool excludedBool)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_ghost_key"] = excludedBool;
								}
								break;
							case "pfm_range_list_titles":
								// Convert range list
								// ex. "numeric", [ 65535 ], [ "Accept all ports" ]
								if (!(
									subkeyEntryDictionary.TryGetValue("pfm_type", out object keyTypeObject)
									&& keyTypeObject is string keyType
									&& subkeyEntryDictionary.TryGetValue("pfm_range_list", out object rangeListObject)
									&& rangeListObject is List<object> rangeList
									&& entry.Value is List<object> titles
									&& titles.Count() == rangeList.Count()))
								{
									// This continue moves to the next key of the entry, so no
									// pretty range list is written when the type is missing, the
									// lists are missing, or their lengths differ.
									continue;
								}

								// NOTE: If mixed types in range list, likely does not work - but also mixed types in enum is presumably broken anyway

								// Iterate
								Dictionary<string, object> prettyRangeList = new Dictionary<string, object>();
								// The index pairs each range value with the title at the same
								// position; equal lengths were checked above.
								int index = 0;
								foreach (object rangeListEntry in rangeList)
								{
									string rangeStringValue = null;
									// For example, type "integer", range [65535] and titles
									// ["Accept all ports"] give {"65535": "Accept all ports"}. A
									// value whose boxed type does not match, or any other type
									// such as "boolean", is skipped, but the index still advances
									// so the titles stay aligned. If two values produce the same
									// string, the later title wins.
									switch (keyType)
									{
										case "string":
											rangeStringValue = rangeListEntry as string;
											break;
										case "integer":
											// The as int? cast only matches a boxed int, so other
											// numeric boxes yield null and are skipped.
											rangeStringValue = (rangeListEntry as int?)?.ToString();
											break;
										case "real":
											// double.ToString() formats with the current culture,
											// so the decimal separator in the key depends on it.
											rangeStringValue = (rangeListEntry as double?)?.ToString();
											break;
									}
									if (rangeStringValue != null)
									{
										prettyRangeList[rangeStringValue] = titles[index];
									}
									index++;
								}

								// Overwrite
								if (prettyRangeList.Count() > 0)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_pretty_range_list"] = prettyRangeList;
								}
								break;
							
							case "pfm_value_placeholder":
								if (entry.Value is string valuePlaceholder)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_value_placeholder"] = valuePlaceholder;
								}
								break;
							case "pfm_platforms":
								// Only a string or a list is carried over; any other value type
								// drops the key.
								if (entry.Value is string || entry.Value is List<object>)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_platforms"] = entry.Value;
								}
								break;
							case "pfm_n_platforms":
								// An explicit pfm_platforms takes precedence, and the exclusion
								// list is then ignored.
								if (subkeyEntryDictionary.ContainsKey("pfm_platforms"))
								{
									break;
								}

								// Convert not-platforms to platforms
								if (entry.Value is List<object> platformsAdvancedList)
								{
									HashSet<string> subkeyPlatforms =
										new HashSet<string>(
											platformsAdvancedList
											.OfType<string>()
											.Select(valueString => valueString.ToLower()));

									// An exclusion list that is empty, or holds no strings, writes
									// no platforms at all.
									if (!subkeyPlatforms.Any())
									{
										continue;
									}

									// Invert to platforms
									HashSet<string> actualPlatforms = new HashSet<string>(cascadingManifestSettings.supportedPlatforms);
									actualPlatforms.ExceptWith(subkeyPlatforms);
									convertedSubkeyEntryDictionary["pfm_cydatra_platforms"] = actualPlatforms.ToList();
								}
								break;
							// Unlike the top level, version values here are kept only when they
							// are strings.
							case "pfm_macos_min":
								if (entry.Value is string min_version_macos)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_macos_introduction"] = min_version_macos;
								}
								break;
							case "pfm_macos_deprecated":
								if (entry.Value is string deprecated_version_macos)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_macos_deprecation"] = deprecated_version_macos;
								}
								break;
							case "pfm_macos_max":
								if (entry.Value is string max_version_macos)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_macos_removal"] = max_version_macos;
								}
								break;
							case "pfm_ios_min":
								if (entry.Value is string min_version_ios)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_ios_introduction"] = min_version_ios;
								}
								break;
							case "pfm_ios_deprecated":
								if (entry.Value is string deprecated_version_ios)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_ios_deprecation"] = deprecated_version_ios;
								}
								break;
							case "pfm_ios_max":
								if (entry.Value is string max_version_ios)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_ios_removal"] = max_version_ios;
								}
								break;
							case "pfm_tvos_min":
								if (entry.Value is string min_version_tvos)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_tvos_introduction"] = min_version_tvos;
								}
								break;
							case "pfm_tvos_deprecated":
								if (entry.Value is string deprecated_version_tvos)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_tvos_deprecation"] = deprecated_version_tvos;
								}
								break;
							case "pfm_tvos_max":
								if (entry.Value is string max_version_tvos)
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_tvos_removal"] = max_version_tvos;
								}
								break;
							case "pfm_type_input":
								// Only the input types "string" and "boolean" map to a control
								// type; other values are dropped.
								if (entry.Value is string type_imput
									&& (type_imput == "string" || type_imput == "boolean"))
								{
									convertedSubkeyEntryDictionary["pfm_cydatra_control_type"] = type_imput;
								}
								break;
							case "pfm_subkeys":
								// Ignore, will process below (order matters)
								break;
							default:
								if (GlobalConstants.ApplePFMKeyVocabulary.Contains(key))
								{
									convertedSubkeyEntryDictionary[key] = entry.Value;
								}
								break;
						}
					}

					// Process subkeys
					if (subkeyEntryDictionary.TryGetValue("pfm_subkeys", out object subSubkeys)
						&& subSubkeys is List<object> subSubkeysList)
					{
						// Nested levels get the same manifest-wide settings; an entry's own
						// platform keys do not narrow what its children receive.
						convertedSubkeyEntryDictionary["pfm_subkeys"] = ConvertSubkeys(subSubkeysList, cascadingManifestSettings);
					}

					// Add common payload key flag
					if (convertedSubkeyEntryDictionary.TryGetValue("pfm_name", out object pfm_name)
						&& pfm_name is string pfm_name_string
						&& CommonPayloadKeys.Contains(pfm_name_string))
					{
						// The lookup uses the converted dictionary, so the flag is set only if
						// pfm_name survived the vocabulary filter. Matching against
						// CommonPayloadKeys is exact.
						convertedSubkeyEntryDictionary["pfm_cydatra_user_visible"] = false;
						
						if (pfm_name_string == "PayloadUUID")
						{
							// PayloadUUID is additionally marked so that its default value is
							// generated as a UUID.
							convertedSubkeyEntryDictionary["pfm_cydatra_default_generate"] = "uuid";
						}
					}

					// Insert
					convertedSubkeys.Add(convertedSubkeyEntryDictionary);
				}
			}

			// Done
			return convertedSubkeys;
		}

		/// <summary>
		/// Payload-level names that are hidden from the user. Membership is checked with
		/// List.Contains, which is exact and case-sensitive.
		/// </summary>
		private static List<string> CommonPayloadKeys = new List<string>()
		{
			"PayloadOrganization",
			"PayloadDescription",
			"PayloadDisplayName",
			"PayloadUUID",
			"PayloadIdentifier",
			"PayloadVersion",
			"PayloadType"
		};
	}
}
