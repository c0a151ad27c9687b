/*
 * Turns standardized manifest plists into Manifest objects and converts plist values to and from
 * plain .NET objects. Reading parses the file, converts it with FrameworkObject into nested
 * dictionaries and lists, and builds the Manifest in ManifestFromDictionary. That method resolves
 * platform support, recurses through pfm_subkeys into key schemas, and finally links groups to the
 * schemas already built. Platform support is resolved top-down, so each key starts from its
 * parent's SupportedOSes and overrides only what it names. Both public readers swallow every error
 * and return null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Claunia.PropertyList;
using NORSANEX.Manifests.Extensions;

namespace NORSANEX.Manifests.Serialization
{
    /// <summary>
    /// Reads standardized manifests: XML plists of "pfm_*" and "pfm_cydatra_*" keys.
    /// </summary>
    public static class PFMSerialization
    {
        /// <summary>
        /// Shared prefix of the app-specific keys; most lookups below are Prefix plus a suffix such
        /// as "icon" or "groups".
        /// </summary>
        private const string Prefix = "pfm_cydatra_";

        /// <summary>
        /// Null for a file that cannot be read or is not a manifest; never throws.
        /// </summary>
        public static Manifest DeserializeFromXMLPlistFile(string path)
        {
            try
            {
                // Only a dictionary root counts as a manifest; an array or scalar root gives null
                // without going further.
                return PropertyListParser.Parse(path) is NSDictionary dictionary ? DeserializeFromDictionaryPlist(dictionary) : null;
            }
            catch (Exception)
            {
                // Unreadable files and malformed contents both end here, so a caller cannot tell
                // them apart.
                return null;
            }
        }

        /// <summary>
        /// Null when the dictionary has no "pfm_domain" string or cannot be read; never throws.
        /// </summary>
        public static Manifest DeserializeFromDictionaryPlist(NSDictionary plist)
        {
            try
            {
                // narrowIntegers stays false, so every integer arrives as long. The "is long" and
                // "as long?" reads below depend on that; an int would make them yield null.
                return ManifestFromDictionary((Dictionary<string, object>)FrameworkObject(plist));
            }
            catch (Exception)
            {
                // Any exception while building the manifest yields null for the whole manifest
                // rather than a partial one.
                return null;
            }
        }

        /// <summary>
        /// Integers become long (int where they fit, when narrowing, as the third-party converter
        /// expects), reals double, arrays List&lt;object&gt;, dictionaries
        /// Dictionary&lt;string, object&gt;, data byte[] and dates DateTime.
        /// </summary>
        internal static object FrameworkObject(NSObject plistObject, bool narrowIntegers = false) => plistObject switch
        {
            NSDictionary dictionary => dictionary.ToDictionary(pair => pair.Key, pair => FrameworkObject(pair.Value, narrowIntegers)),
            NSArray array => array.Select(item => FrameworkObject(item, narrowIntegers)).ToList(),
            NSNumber number when number.isBoolean() => number.ToBool(),
            NSNumber number when number.isInteger() => narrowIntegers && number.ToLong() is >= int.MinValue and <= int.MaxValue ? (object)number.ToInt() : number.ToLong(),
            NSNumber number => number.ToDouble(),
            NSString text => text.Content,
            NSData data => data.Bytes,
            NSDate date => date.Date,
            null => null,
            _ => plistObject.ToObject()
        };

        /// <summary>
        /// The reverse of FrameworkObject for writing: any list or set becomes an array; null
        /// entries of dictionaries are left out.
        /// </summary>
        internal static NSObject PlistObject(object value) => value switch
        {
            bool boolean => new NSNumber(boolean),
            int integer => new NSNumber(integer),
            long integer => new NSNumber(integer),
            double real => new NSNumber(real),
            string text => new NSString(text),
            byte[] data => new NSData(data),
            DateTime date => new NSDate(date),
            IDictionary<string, object> dictionary => dictionary.Where(pair => pair.Value != null).Aggregate(new NSDictionary(), (plist, pair) => { plist[pair.Key] = PlistObject(pair.Value); return plist; }),
            System.Collections.IEnumerable list => new NSArray(list.Cast<object>().Select(PlistObject).ToArray()),
            _ => NSObject.Wrap(value)
        };

        /// <summary>
        /// Platforms are resolved before the subkeys because each subkey inherits them, and subkeys
        /// are built before groups, which look keys up by name.
        /// </summary>
        private static Manifest ManifestFromDictionary(Dictionary<string, object> dictionary)
        {
            // A missing or non-string domain rejects the whole manifest; every other field may be
            // absent and simply stays null.
            if (!(dictionary.Get("pfm_domain") is string domain)) return null;

            var supportedOSes = ResolveSupportedOSes(dictionary, null);
            var subkeys = KeySchemas(dictionary, supportedOSes);
            // Values of the wrong type become null through as/is instead of throwing. For example,
            // a sort priority of -1, or one above uint.MaxValue, is dropped. The category name is
            // matched ignoring case, and a relative or unparsable documentation URL gives null.
            return new Manifest
            {
                Title = dictionary.Get("pfm_title") as string,
                Description = dictionary.Get("pfm_description") as string,
                Domain = domain,
                Subkeys = subkeys,
                SupportedOSes = supportedOSes,
                FileBasedPayload = dictionary.Get(Prefix + "file_based_payload") as bool?,
                PayloadFileDataSubkeyName = dictionary.Get(Prefix + "payload_file_data_subkey_name") as string,
                PayloadFileNameSubkeyName = dictionary.Get(Prefix + "payload_file_name_subkey_name") as string,
                SortPriority = dictionary.Get(Prefix + "sort_priority") is long sortPriority && sortPriority >= 0 && sortPriority <= uint.MaxValue ? (uint)sortPriority : null,
                DocumentationUri = UriValue(dictionary.Get("pfm_documentation_url")),
                Note = dictionary.Get("pfm_note") as string,
                Interpreted = dictionary.Get(Prefix + "interpreted") as bool?,
                Icon = dictionary.Get(Prefix + "icon") is byte[] icon ? icon.ToImmutableArray() : null,
                IconIsTemplate = dictionary.Get(Prefix + "icon_is_template") as bool?,
                Category = Enum.TryParse(dictionary.Get(Prefix + "category") as string, true, out Manifest.Categories category) ? category : null,
                Groups = Groups(dictionary, subkeys),
            };
        }

        /// <summary>
        /// "pfm_cydatra_groups" maps each title to key names; "pfm_cydatra_groups_order" lists
        /// the titles in display order, and groups it leaves out follow.
        /// </summary>
        private static ImmutableArray<Group>? Groups(Dictionary<string, object> dictionary, ImmutableList<KeySchema> subkeys)
        {
            // Without a groups dictionary the result is null, not an empty array.
            if (!(dictionary.Get(Prefix + "groups") is Dictionary<string, object> groups)) return null;
            // Order entries that are not strings, or that name no existing group, are ignored.
            var order = (dictionary.Get(Prefix + "groups_order") as List<object> ?? new List<object>()).OfType<string>().Where(groups.ContainsKey);
            // Concat plus Distinct puts ordered titles first and the rest after, in the order
            // groups.Keys yields them; order [B] with groups A and B gives B, A. A key name that
            // matches no subkey is dropped, and a repeated subkey name resolves to its first
            // schema.
            return order.Concat(groups.Keys).Distinct().Select(title => new Group
            {
                Title = title,
                KeySchemas = ((groups[title] as List<object>) ?? new List<object>()).OfType<string>().Select(name => subkeys?.FirstOrDefault(subkey => subkey.Name == name)).OfType<KeySchema>().ToList()
            }).ToImmutableArray();
        }

        /// <summary>
        /// The result is null, not an empty list, when there is no pfm_subkeys array, and entries
        /// that are not dictionaries are skipped.
        /// </summary>
        private static ImmutableList<KeySchema> KeySchemas(Dictionary<string, object> dictionary, SupportedOSes parentSupportedOSes)
        {
            if (!(dictionary.Get("pfm_subkeys") is List<object> subkeys)) return null;
            // Each child gets this level's resolved platforms as its parent, which carries
            // inheritance down the whole tree.
            return subkeys.OfType<Dictionary<string, object>>().Select(subkey => KeySchemaFromDictionary(subkey, parentSupportedOSes)).ToImmutableList();
        }

        private static KeySchema KeySchemaFromDictionary(Dictionary<string, object> dictionary, SupportedOSes parentSupportedOSes)
        {
            // Resolved first so the nested subkeys below inherit this key's platforms rather than
            // the manifest's.
            var supportedOSes = ResolveSupportedOSes(dictionary, parentSupportedOSes);
            // Inclusion rules come before exclusion rules in one list; the exclusion flag tells
            // them apart.
            var conditionals = ConditionalsFrom(dictionary, "pfm_conditionals", false).Concat(ConditionalsFrom(dictionary, "pfm_exclude", true)).ToList();
            // DataType needs an exact-case name that the enum defines. A numeric string such as
            // "99" gets past Enum.TryParse but is rejected by IsDefined. Required is true only for
            // "always"; any other string gives false, and an absent key gives null.
            return new KeySchema
            {
                Name = dictionary.Get("pfm_name") as string,
                Title = dictionary.Get("pfm_title") as string,
                Description = dictionary.Get("pfm_description") as string,
                DataType = Enum.TryParse(dictionary.Get("pfm_type") as string, false, out KeySchema.DataTypes dataType) && Enum.IsDefined(dataType) ? dataType : null,
                DefaultValue = dictionary.Get("pfm_default"),
                Subkeys = KeySchemas(dictionary, supportedOSes),
                RangeList = (dictionary.Get("pfm_range_list") as List<object>)?.ToImmutableArray(),
                RangeMin = dictionary.Get("pfm_range_min"),
                RangeMax = dictionary.Get("pfm_range_max"),
                PrettyRangeList = (dictionary.Get(Prefix + "pretty_range_list") as Dictionary<string, object>)?.ToImmutableDictionary(),
                RepetitionMin = dictionary.Get("pfm_repetition_min") as long?,
                RepetitionMax = dictionary.Get("pfm_repetition_max") as long?,
                Format = dictionary.Get("pfm_format") as string,
                DocumentationUri = UriValue(dictionary.Get("pfm_documentation_url")),
                Note = dictionary.Get("pfm_note") as string,
                ValuePlaceholder = dictionary.Get(Prefix + "value_placeholder") as string,
                AllowedFileExtensions = (dictionary.Get(Prefix + "allowed_file_extensions") as List<object>)?.OfType<string>().ToList(),
                AllowedDataSignatures = (dictionary.Get(Prefix + "allowed_data_signatures") as List<object>)?.OfType<byte[]>().Select(signature => signature.ToImmutableArray()).ToList(),
                ControlType = dictionary.Get(Prefix + "control_type") as string,
                Ghost = dictionary.Get(Prefix + "ghost_key") as bool?,
                UserVisible = dictionary.Get(Prefix + "user_visible") as bool?,
                UserEditable = dictionary.Get(Prefix + "user_editable") as bool?,
                IndentationLevel = dictionary.Get(Prefix + "indentation_level") as long?,
                SortingIndex = dictionary.Get(Prefix + "sorting_index") as long?,
                Suggestions = (dictionary.Get(Prefix + "suggestions") as List<object>)?.ToList(),
                TypeAdapter = dictionary.Get(Prefix + "type_adapter") as string,
                PayloadReference = (dictionary.Get(Prefix + "payload_reference") as List<object>)?.OfType<string>().ToList(),
                WriteEmpty = dictionary.Get(Prefix + "write_empty") as bool?,
                Conditionals = conditionals.Count > 0 ? conditionals : null,
                Required = dictionary.Get("pfm_require") is string require ? require == "always" : null,
                SupportedOSes = supportedOSes,
            };
        }

        /// <summary>
        /// Each rule of the list becomes a Conditional; rules without a valid target condition
        /// are dropped.
        /// </summary>
        private static IEnumerable<Conditional> ConditionalsFrom(Dictionary<string, object> dictionary, string key, bool exclusion)
        {
            // A missing or non-list value yields no rules, and OfType removes the prototypes that
            // came back null.
            return ((dictionary.Get(key) as List<object>) ?? new List<object>()).OfType<Dictionary<string, object>>()
                .Select(rule => Conditional.NewConditionalPrototype(rule, exclusion)).OfType<Conditional>();
        }

        /// <summary>
        /// Platforms come from "pfm_cydatra_platforms" (a token or a list of tokens, the model
        /// names in lower case), else from the parent, else from the models the per-model keys
        /// name. Each entry starts from the parent's (or Introduced "all") and takes the
        /// "pfm_cydatra_&lt;token&gt;_*" keys, "pfm_cydatra_supervision_required" and
        /// "pfm_cydatra_single_payload" given here. Null when there is no platform data at all.
        /// </summary>
        private static SupportedOSes ResolveSupportedOSes(Dictionary<string, object> dictionary, SupportedOSes parentSupportedOSes)
        {
            // Every model the enum defines; platform tokens are matched against their lower-cased
            // names.
            var allModels = (SupportedOSes.Models[])Enum.GetValues(typeof(SupportedOSes.Models));
            // A single string is wrapped as a one-item list so both forms share the same matching;
            // any other type counts as absent.
            var platforms = dictionary.Get(Prefix + "platforms") switch
            {
                string token => new List<object> { token },
                List<object> tokens => tokens,
                _ => null
            };
            IEnumerable<SupportedOSes.Models> models;
            if (platforms != null)
            {
                // Tokens are lower-cased and matched through a set, so case does not matter and
                // tokens that name no model are ignored.
                var tokens = platforms.OfType<string>().Select(token => token.ToLowerInvariant()).ToHashSet();
                models = allModels.Where(model => tokens.Contains(Token(model)));
            }
            else if (parentSupportedOSes != null)
            {
                // With no list of its own, a key covers exactly the parent's models.
                models = parentSupportedOSes.AllSupportedOSes.Select(pair => pair.Key);
            }
            else
            {
                // At the top level without a list, a model counts when any key begins with its
                // per-model prefix, such as Prefix plus token plus "_introduction".
                models = allModels.Where(model => dictionary.Keys.Any(key => key.StartsWith(Prefix + Token(model) + "_")));
            }
            var modelList = models.ToList();
            // No models and no list means this level has no platform data, so the parent's value
            // passes through unchanged (null at the top level). An explicit list that matches
            // nothing instead produces an empty SupportedOSes.
            if (modelList.Count == 0 && platforms == null) return parentSupportedOSes;

            var supervised = dictionary.Get(Prefix + "supervision_required") as bool?;
            // Key-wide fallbacks sit between a per-model value and the parent's; single_payload
            // true gives Multiple false.
            var singlePayload = dictionary.Get(Prefix + "single_payload") as bool?;
            return new SupportedOSes(modelList.Select(model =>
            {
                string prefix = Prefix + Token(model) + "_";
                // With no parent, or when the parent's indexer gives null for this model, the
                // entry starts from Introduced "all" with the other fields at their defaults.
                var parent = parentSupportedOSes?[model] ?? new SupportedOS { Introduced = "all" };
                // A per-model key wins, then the key-wide fallback where one exists, then the
                // parent. For example, no per-model supervised key, supervision_required true and
                // a parent value of false give Supervised true. The enrollment dictionaries
                // replace the parent's as a whole rather than merging.
                return new KeyValuePair<SupportedOSes.Models, SupportedOS>(model, parent with
                {
                    Introduced = dictionary.Get(prefix + "introduction") as string ?? parent.Introduced,
                    Deprecated = dictionary.Get(prefix + "deprecation") as string ?? parent.Deprecated,
                    Removed = dictionary.Get(prefix + "removal") as string ?? parent.Removed,
                    Multiple = dictionary.Get(prefix + "multiple") as bool? ?? !singlePayload ?? parent.Multiple,
                    DeviceChannel = dictionary.Get(prefix + "device_channel") as bool? ?? parent.DeviceChannel,
                    UserChannel = dictionary.Get(prefix + "user_channel") as bool? ?? parent.UserChannel,
                    Supervised = dictionary.Get(prefix + "supervised") as bool? ?? supervised ?? parent.Supervised,
                    RequiresDEP = dictionary.Get(prefix + "requires_dep") as bool? ?? parent.RequiresDEP,
                    UserApprovedMDM = dictionary.Get(prefix + "user_approved_mdm") as bool? ?? parent.UserApprovedMDM,
                    AllowManualInstall = dictionary.Get(prefix + "allow_manual_install") as bool? ?? parent.AllowManualInstall,
                    AlwaysSkippable = dictionary.Get(prefix + "always_skippable") as bool? ?? parent.AlwaysSkippable,
                    UserEnrollment = dictionary.Get(prefix + "user_enrollment") is Dictionary<string, object> userEnrollment ? new UserEnrollment(userEnrollment) : parent.UserEnrollment,
                    SharedIPad = dictionary.Get(prefix + "shared_ipad") is Dictionary<string, object> sharedIPad ? new SharedIPad(sharedIPad) : parent.SharedIPad,
                });
            }));
        }

        /// <summary>
        /// The same lower-cased name serves both as the platform token and inside the per-model key
        /// prefixes.
        /// </summary>
        private static string Token(SupportedOSes.Models model) => model.ToString().ToLowerInvariant();

        /// <summary>
        /// Only absolute URIs are kept; a relative path or a non-string gives null.
        /// </summary>
        private static Uri UriValue(object value) => value is string text && Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri : null;
    }
}
