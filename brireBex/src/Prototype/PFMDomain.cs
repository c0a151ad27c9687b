using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using NORSANEX.Manifests;
using NORSANEX.Manifests.Extensions;
using NORSANEX.Manifests.Serialization;
using Claunia.PropertyList;
using MainStrings = brireBex.Properties.MainStrings;

namespace brireBex.Prototype
{
	/// <summary>
	/// Wraps a deserialized Manifest and adds the data the editor needs: icon, category, key
	/// prototypes, search lists and display group labels. Instances come only from NewPFMDomain or
	/// the ad hoc factories.
	/// </summary>
	public class PFMDomain
	{
		//PFM Properties
		private readonly Manifest manifest;
		
		//PFMDomain properties
		public string Title => this.manifest.Title;
		
		public string Descriptionline => this.manifest.Description;
		
		public string DomainString => this.manifest.Domain;
		
		public bool SinglePayload
		{
			get
			{
				SupportedOSes supportedOSes = this.manifest.SupportedOSes;
				
				// With no OS information at all, the domain is treated as single-payload.
				if (supportedOSes == null)
					return true;
				
				// A payload counts as single unless any supported OS entry sets Multiple to true;
				// a missing Multiple value counts as false.
				return !supportedOSes.AllSupportedOSes.Any(kvp => kvp.Value.Multiple.GetValueOrDefault());
			}
		}
		
		public bool FileBasedPayload => this.manifest.FileBasedPayload.GetValueOrDefault();

		/// <summary>
		/// Original keyName of data subkey for file-based domains, which is wanted by some domains for the internal import feature that requires
		/// construct of integral payload datablock based on file data
		/// This is not used at all for external profile import
		/// </summary>
		public string PayloadFileDataSubkeyName => this.manifest.PayloadFileDataSubkeyName;

		/// <summary>
		/// Original keyName of payload filename subkey for file-based domains, which is wanted by some domains for the internal import feature
		/// This is not used at all for external profile import
		/// </summary>
		public string PayloadFileNameSubkeyName => this.manifest.PayloadFileNameSubkeyName;

		/// <summary>
		/// Manifests without a sort priority fall back to 999, which places them after any domain
		/// that sets a smaller priority.
		/// </summary>
		public uint SortPriority => this.manifest.SortPriority.GetValueOrDefault(999);
		
		public SupportedOSes SupportedOSes => this.manifest.SupportedOSes;

		/// <summary>
		/// iPhone Configuration Utility Payload Reference Link
		/// </summary>
		public Uri DocumentationUri => this.manifest.DocumentationUri;
		
		public string Note => this.manifest.Note;

		/// <summary>
		/// As data parsed into standard Apple-format data if interpreted setting is true
		/// </summary>
		public bool IsInterpreted => this.manifest.Interpreted.GetValueOrDefault();

		//Keys
		public List<PFMKeyPrototype> KeyPrototypes
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The PFMKeyPrototype serving as the payload file data subkey, for the integral bit only
		/// </summary>
		public PFMKeyPrototype PayloadFileDataSubkeyPrototype
		{
			get;
			private set;
		}
		
		/// <summary>
		/// User is the fallback category; NewPFMDomain only overrides it for the general
		/// configuration domain or a manifest category found in domainCategoryMap.
		/// </summary>
		public Category DomainCategory
		{
			get;
			private set;
		} = Category.User;
		
		public System.Windows.Media.ImageSource Icon
		{
			get;
			private set;
		}
		
		//True if the icon has a transparent background and frosted puck made out of black/white; a plain twotone frosted puck
		//False if the icon is appropriate as-is; typically a provider logo, app icon or some other colorful design
		public bool IconIsTemplate
		{
			get;
			private set;
		}
		
		//Profile contents search
		//Requirement for these lists: Indices correspond between lists
		public List<string> AllKeyNames
		{
			get;
			private set;
		}
		
		public List<string> AllKeyTitles
		{
			get;
			private set;
		}

		public List<string> AllKeyDescriptions
		{
			get;
			private set;
		}
		
		//Group parsing
		//Key: Display group index, i.e. [0, ...Groups.Count - 1] [++Groups.Count - 1 if individual keys present]
		//Value: The label/title for the section
		//Note: This data structure is by-index, i.e. both contiguous and zero-based, even when placed into UI
		public Dictionary<int, string> DisplayGroupsLabelMap
		{
			get;
			private set;
		}
		
		public bool IsUnfamiliar
		{
			get;
			private set;
		}
		
		private PFMDomain(Manifest manifest)
		{
			this.manifest = manifest;
		}
		
		/// <summary>
		/// General-purpose initializer.
		/// </summary>
		public static PFMDomain NewPFMDomain(Manifest manifest)
		{
			// Title, description, domain and subkeys are all required; a manifest missing any of
			// them yields null, and the caller skips it.
			if (manifest.Title == null) return null;
			if (manifest.Description == null) return null;
			if (!(manifest.Domain is string domain)) return null;
			if (!(manifest.Subkeys is ImmutableList<KeySchema> subkeys)) return null;
			
			//Instantiate
			PFMDomain ret = new PFMDomain(manifest);
			
			//Icon from manifest data if present, else fallback
			if (manifest.Icon is ImmutableArray<byte> value && Utilities.BitmapImageFromByteArray(value.ToArray()) is System.Windows.Media.ImageSource icon)
			{
				ret.Icon = icon;
				ret.IconIsTemplate = manifest.IconIsTemplate.GetValueOrDefault();
			}
			else
			{
				(ret.Icon, ret.IconIsTemplate) = PFMDomainManager.IconForDomain(domain);
			}
			
			//Key Propotypes
			ret.KeyPrototypes = PFMKeyPrototype.CreateKeyPrototypesArray(subkeys, false) ?? new List<PFMKeyPrototype>();
			
			//Search Strings
			List<string> allKeyNames = new List<string>();
			List<string> allKeyTitles = new List<string>();
			List<string> allKeyDescriptions = new List<string>();
			
			foreach (var prototype in ret.KeyPrototypes)
			{
				// A prototype that returns null contributes to none of the three lists. This keeps
				// their indices aligned, as long as each returned triple has lists of equal
				// length.
				var contents = prototype.AllKeyNamesAndTitles();
				if (contents == null) continue;
				(List<string> names, List<string> titles, List<string> descriptions) = contents;
				
				allKeyNames.AddRange(names);
				allKeyTitles.AddRange(titles);
				allKeyDescriptions.AddRange(descriptions);
			}
			
			ret.AllKeyNames = allKeyNames;
			ret.AllKeyTitles = allKeyTitles;
			ret.AllKeyDescriptions = allKeyDescriptions;
			
			//Domain Category
			if (ret.DomainString == NORSANEX.Manifests.GlobalConstants.GeneralConfigurationDomainString)
			{
				ret.DomainCategory = Category.Root;
			}
			else if (manifest.Category is Manifest.Categories categoryValue && domainCategoryMap.Value.TryGetValue(categoryValue, out Category category))
			{
				ret.DomainCategory = category;
			}
			
			//Groups
			ret.IsUnfamiliar = false;
			
			// A single group adds nothing over an ungrouped layout, so at least two groups are
			// needed before grouping is set up.
			if (manifest.Groups is ImmutableArray<NORSANEX.Manifests.Group> groups && groups.Count() > 1)
			{
				ret.SetUpGroups();
			}
			
			//PayloadFileDataSubkeyName
			if (ret.PayloadFileDataSubkeyName is string name)
			{
				// Only top-level prototypes are searched, so a data subkey nested deeper is never
				// found and the property stays null.
				var dataSubkeyPrototype = ret.KeyPrototypes.FirstOrDefault(prototype => prototype.Name == name);
				if (dataSubkeyPrototype != null)
				{
					ret.PayloadFileDataSubkeyPrototype = dataSubkeyPrototype;
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// This initializer is only for use with the PFM template, for use in creating a temp manifest to accommodate unfamiliar keys.
		/// </summary>
		public static PFMDomain NewAdHocFromPayload(Dictionary<string, object> payloadDictionary)
		{
			//Get domain string from payload dictionary
			if (!(payloadDictionary.TryGetValue(GlobalConstants.CommonPayloadKeyNames.PayloadType, out object typeEntry))) return null;
			if (!(typeEntry is string domainString)) return null;
			
			// Building from a domain string alone is enough, because the payload's other keys are
			// not used to shape the manifest.
			return NewAdHocFromDomainString(domainString);
		}
		
		public static PFMDomain NewAdHocFromDomainString(string domainString)
		{
			if (!(ManifestBuilder.GetPFMTemplate() is NSDictionary template)) return null;
			if (!(template.Get("pfm_subkeys") is NSArray commonKeys)) return null;
			if (!(commonKeys.ToObject() is object[] commonKeysBranched)) return null;
			
			//We need to know what the "pfm_default" entry for PayloadIdentifier is supposed to be; when building
			//a manifest normally this comes from the plist, but here we are building from the template
			//Edit it in places, else prompt editor will not show key value
			Dictionary<string, object> payloadIdentifierCommonKey = commonKeysBranched
				.OfType<Dictionary<string, object>>()
				.First(commonKey =>
				{
					if (!(commonKey.Get("pfm_name") is string name)) return false;
					return name == GlobalConstants.CommonPayloadKeyNames.PayloadIdentifier;
				});
			if (payloadIdentifierCommonKey != null)
			{
				payloadIdentifierCommonKey["pfm_default"] = domainString;
				template["pfm_subkeys"] = PFMSerialization.PlistObject(commonKeysBranched);
			}
			
			//This is not exactly correct ("pfm_*" are metadata for the manifest, not for the domain), but it's not a problem here because
			//this manifest will only be used ephemerally for a single import; never a save.
			template["pfm_domain"] = new NSString(domainString);
			template["pfm_title"] = new NSString(domainString);
			template["pfm_description"] = new NSString("");
			
			//Construct manifest
			if (!(PFMSerialization.DeserializeFromDictionaryPlist(template) is Manifest templateManifest)) return null;
			
			//Construct PFMDomain
			if (!(PFMDomain.NewPFMDomain(templateManifest) is PFMDomain ret)) return null;
			
			//Set unfamiliar
			ret.AllKeyNames = new List<string>();
			ret.AllKeyTitles = new List<string>();
			ret.AllKeyDescriptions = new List<string>();
			ret.IsUnfamiliar = true;
			
			// This icon replaces whatever NewPFMDomain chose, so every unfamiliar domain looks the
			// same.
			ret.Icon = Utilities.LoadResourceImageByName("domainIconUnfamiliar.png");
			
			return ret;
		}
		
		private void SetUpGroups()
		{
			if (!(manifest.Groups is ImmutableArray<NORSANEX.Manifests.Group> groups)) return;
			
			// ToDictionary throws when two groups share a title, so group titles must be unique
			// within a manifest.
			Dictionary<string, List<string>> keySchemaNamesForGroupTitles = groups.ToDictionary(
				group => group.Title,
				group => group.KeySchemas.Select(keySchema => keySchema.Name).OfType<string>().ToList()
			);
			List<string> orderedGroupTitles = groups.Select(group => group.Title).ToList();

			Dictionary<string, List<PFMKeyPrototype>> keyPrototypesForGroupTitles = new Dictionary<string, List<PFMKeyPrototype>>();
			List<PFMKeyPrototype> orphanedKeyPrototypes = new List<PFMKeyPrototype>();

			foreach (var keyPrototype in KeyPrototypes)
			{
				// Hidden keys are skipped from grouping, except unnamed ones. Those are kept and
				// always end up among the orphans, because Contains(null) never matches a name.
				if (!keyPrototype.UserVisible && keyPrototype.Name != null) continue;
				
				// A key listed in several groups goes to the first one the dictionary enumerates.
				string groupTitle = keySchemaNamesForGroupTitles.FirstOrDefault(pair => pair.Value.Contains(keyPrototype.Name)).Key;
				
				if (String.IsNullOrEmpty(groupTitle))
				{
					orphanedKeyPrototypes.Add(keyPrototype);
				}
				else
				{
					if (!keyPrototypesForGroupTitles.ContainsKey(groupTitle)) keyPrototypesForGroupTitles[groupTitle] = new List<PFMKeyPrototype> { keyPrototype };
					else keyPrototypesForGroupTitles[groupTitle].Add(keyPrototype);
				}
			}

			// When every visible key lands in one section, grouping is dropped and
			// DisplayGroupsLabelMap stays null.
			if (keyPrototypesForGroupTitles.Count + (orphanedKeyPrototypes.Count == 0 ? 0 : 1) < 2) return;

			Dictionary<int, string> displayGroup = new Dictionary<int, string>();
			// Groups are walked in manifest order, and those with no visible keys are skipped, so
			// indices stay contiguous from zero. For example, groups A, B, C with B empty map to
			// 0:A and 1:C.
			foreach (var title in orderedGroupTitles ?? new List<string>(keySchemaNamesForGroupTitles.Keys))
			{
				if(keyPrototypesForGroupTitles.TryGetValue(title, out List<PFMKeyPrototype> keys))
				{
					int index = displayGroup.Count;
					displayGroup[index] = title;
					foreach (var key in keys)
					{
						key.DisplayGroupIndex = index;
					}
				}
			}

			if (orphanedKeyPrototypes.Count > 0)
			{
				// Orphaned keys always take the last index, one past the last named group.
				int index = displayGroup.Count;
				foreach (var key in orphanedKeyPrototypes)
				{
					key.DisplayGroupIndex = index;
				}

				string title = MainStrings.Other_FieldGrouping_Label;
				// The label is renamed until it differs from every real group title that holds
				// keys. For example, if "Other" is taken, "Other 1" is tried next, then "Other 2".
				for (int i = 0; i != int.MaxValue; i++)
				{
					if (!keyPrototypesForGroupTitles.ContainsKey(title))
					{
						displayGroup[index] = title;
						break;
					}
					else
					{
						title = MainStrings.Other_FieldGrouping_Label + " " + (i + 1);
					}
				}
			}

			DisplayGroupsLabelMap = displayGroup;
		}
		
		/// <summary>
		/// Values are ordered Root, System, Application, User.
		/// </summary>
		public enum Category : int
		{
			Root = 0,
			System = 1,
			Application = 2,
			User = 3
		}
		
		/// <summary>
		/// Manifest categories without a case here, such as a user category, are left out of the
		/// map and so fall back to User.
		/// </summary>
		private static Lazy<Dictionary<Manifest.Categories, Category>> domainCategoryMap = new Lazy<Dictionary<Manifest.Categories, Category>>(() =>
		{
			Dictionary<Manifest.Categories, Category> dictionary = new Dictionary<Manifest.Categories, Category>();
			
			foreach (Manifest.Categories v in Enum.GetValues(typeof(Manifest.Categories)))
			{
				switch (v)
				{
					case Manifest.Categories.Root:
						dictionary[v] = Category.Root;
						break;
					case Manifest.Categories.System:
						dictionary[v] = Category.System;
						break;
					case Manifest.Categories.Application:
						dictionary[v] = Category.Application;
						break;
				}
			}
			
			return dictionary;
		});
	}
}
