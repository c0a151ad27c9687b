/*
 * Models one payload of a profile as a list of PreferenceKey objects built from a domain
 * prototype, plus a dictionary of input entries that match no key prototype. Constructors either
 * parse a raw dictionary or adopt existing keys, then may fill common keys such as UUID,
 * identifier, type and version, and finally wire conditionals across the whole key tree. Lookups
 * follow dotted paths through nested dictionary-kind keys, and PayloadDictionary turns the keys
 * back into a plain serializable dictionary. For the managed-preferences domain, MCX settings
 * dictionaries are expanded into typed subkeys using prototypes of other domains found through the
 * profile's domain manager.
 */
using NORSANEX.Manifests;
using NORSANEX.Manifests.Extensions;
using Functional;
using brireBex.Prototype;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using static brireBex.GlobalConstants;

namespace brireBex.Model
{
    /// <summary>
    /// Change notification covers only UnfamiliarPreferenceKeys; PreferenceKeys, Profile and
    /// DomainPrototype change without raising PropertyChanged.
    /// </summary>
    public class Payload : INotifyPropertyChanged
    {
        #region Public Static Variables
        /// <summary>
        /// The labels are the same strings that GetMCXCompatiblePreferenceKeys matches when it
        /// reads mode names from PayloadContent.
        /// </summary>
        public static Dictionary<Payload.MCXMode, String> MCXModeStringRepresentationMap = new Dictionary<MCXMode, String> { { MCXMode.mcxForce, "Forced" }, { MCXMode.mcxSetOnce, "Set-Once" } };
        #endregion

        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Private Variables
        /// <summary>
        /// Input entries whose names match no key prototype, kept so PayloadDictionary can write
        /// them back out; null when there was no input dictionary or nothing was left over.
        /// </summary>
        private Dictionary<String, Object> unfamiliarPreferenceKeys;
        #endregion

        #region Public Variables
        /// <summary>
        /// May be null; ResetUUID then returns null and the MCX expansion in the dictionary
        /// constructor is skipped.
        /// </summary>
        public Profile Profile;

        public PFMDomain DomainPrototype { get; private set; }

        /// <summary>
        /// Null when no display-name key exists or its value is not a string.
        /// </summary>
        public String DisplayName => (GetDisplayNameKey()?.Value as String);

        public Dictionary<String, Object> UnfamiliarPreferenceKeys
        {
            get => unfamiliarPreferenceKeys;
            set => this.SetProperty(ref unfamiliarPreferenceKeys, value);
        }

        /// <summary>
        /// Top-level keys only; nested keys live inside the values of dictionary-kind and
        /// array-kind keys.
        /// </summary>
        public List<PreferenceKey> PreferenceKeys { get; private set; } = new List<PreferenceKey>();
        #endregion

        #region Private Methods
        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default, which is reference equality for a
        /// dictionary, so assigning a new dictionary with equal contents still stores it and
        /// notifies. A null property name skips both the store and the event.
        /// </summary>
        private void SetProperty<T>(ref T storage, T value, [CallerMemberName] String propertyName = null)
        {
            if (propertyName is String actualPropertyName)
            {
                var eqcomparer = EqualityComparer<T>.Default;
                if (!eqcomparer.Equals(storage, value))
                {
                    storage = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(actualPropertyName));
                }
            }
        }
        #endregion


        #region Initializers
        /// <summary>
        /// Builds one key per named prototype, in prototype order. Example: input {A: 1, X: 2} with
        /// prototypes A and B gives A = 1, B with no value, and unfamiliar keys {X: 2}. With a null
        /// input every key is set to its default value instead.
        /// </summary>
        public Payload(PFMDomain domainPrototype, Profile profile, Dictionary<String, Object> dictionary)
        {
            this.DomainPrototype = domainPrototype;
            this.Profile = profile;

            // This local shadows the field; the field is assigned only further down, and only when
            // leftovers exist.
            Dictionary<String, Object> unfamiliarPreferenceKeys = null;
            if (dictionary is Dictionary<String, Object> inputDictionary)
            {
                // Leftovers are removed from this copy, so the caller's dictionary is never
                // modified here.
                unfamiliarPreferenceKeys = (new Dictionary<String, Object>(inputDictionary));
            }

            foreach (var keyPrototype in this.DomainPrototype.KeyPrototypes)
            {
                if (keyPrototype.Name is String keyPrototypeName)
                {
                    PreferenceKey subKey;
                    if (dictionary != null && dictionary.TryGetValue(keyPrototypeName, out Object value))
                    {
                        subKey = new PreferenceKey(keyPrototype, value, null, this);
                        unfamiliarPreferenceKeys?.Remove(keyPrototypeName);
                    }
                    else
                    {
                        subKey = new PreferenceKey(keyPrototype, null, this);
                        // Defaults apply only when the whole input is absent; a key merely missing
                        // from a supplied dictionary stays empty.
                        if (dictionary == null)
                        {
                            subKey.SetDefaultValue(true);
                        }
                    }

                    this.PreferenceKeys.Add(subKey);
                }
            }

            // A null or emptied copy leaves the field null, so a payload with no leftovers carries
            // no unfamiliar dictionary.
            if (unfamiliarPreferenceKeys?.Count > 0)
            {
                this.unfamiliarPreferenceKeys = unfamiliarPreferenceKeys;
            }

            // Each MCX settings dictionary is rebuilt into subkeys using the prototypes of the
            // domain whose DomainString equals the bundle ID, minus common payload key names. If
            // there is no profile, no such domain, no dictionary value or no result from
            // InstantiateDictionarySubkeys, the value stays as parsed.
            if (DomainPrototype.DomainString == GlobalConstants.ManagedPreferencesDomainString)
            {
                foreach ((PreferenceKey payloadKey, String bundleID, MCXMode mcxMode) in GetMCXCompatiblePreferenceKeys())
                {
                    if (payloadKey.Value is Dictionary<String, Object> payloadInnerDict
                        && profile?.DomainManager.DomainsArray().FirstOrDefault(domain => domain.DomainString == bundleID) is PFMDomain preferencesDomainPrototype
                        && preferencesDomainPrototype
                            .KeyPrototypes
                            .Filter(
                                    prototype => !(prototype.Name is String name && GlobalConstants.CommonPayloadKeyNames.AllCases.Contains(name))
                                   ) is List<PFMKeyPrototype> nonCommonPayloadKeysPrototype
                       && PreferenceKey.InstantiateDictionarySubkeys(payloadInnerDict, nonCommonPayloadKeysPrototype, payloadKey) is Dictionary<String, Object> innerDictionarySubkeys)
                    {
                        payloadKey.Value = innerDictionarySubkeys;
                    }
                }
            }

            // Runs last because conditionals resolve their target paths through GetPreferenceKey,
            // which needs every key and expanded subkey in place.
            this.SetUpKeyConditionals(this.PreferenceKeys);
        }

        /// <summary>
        /// Adopts existing keys as top-level keys of this payload by clearing their parent key and
        /// pointing them here, then appends an empty key for each common-payload prototype not
        /// already present.
        /// </summary>
        public Payload(PFMDomain domainPrototype, IEnumerable<PreferenceKey> preferenceKeys, Profile profile)
        {
            this.DomainPrototype = domainPrototype;
            this.Profile = profile;

            foreach (PreferenceKey subKey in preferenceKeys)
            {
                subKey.ParentKey = null;
                subKey.ParentPayload = this;
            }

            this.PreferenceKeys = preferenceKeys.ToList();

            var commonPayloadKeyNames = GlobalConstants.CommonPayloadKeyNames.AllCases;

            foreach (var prototype in DomainPrototype.KeyPrototypes.Filter(
                    (prototype) => prototype.Name is String name && commonPayloadKeyNames.Contains(name)))
            {
                // A key counts as present when any adopted key has a prototype with the same name.
                if (prototype.Name is String prototypeName
                    && this.PreferenceKeys.FirstOrDefault(preferenceKey => preferenceKey.Prototype.Name == prototypeName) is null)
                {
                    var subKey = new PreferenceKey(prototype, null, this);
                    this.PreferenceKeys.Add(subKey);
                }
            }

            // Fills the keys appended above, since they were created without values.
            this.AddMissingCommonKeys();
            this.SetUpKeyConditionals(this.PreferenceKeys);
        }
        
        /// <summary>
        /// Common keys are filled only after the main constructor has already set up conditionals.
        /// </summary>
        public Payload(PFMDomain domainPrototype, Profile profile, Dictionary<String, Object> dictionary, Boolean addMissingCommonKeys) : this(domainPrototype, profile, dictionary)
        {
            if (addMissingCommonKeys)
            {
                this.AddMissingCommonKeys();
            }
        }

        /// <summary>
        /// Casting null selects the dictionary overload, so every key starts at its default value.
        /// The given UUID then replaces the UUID value and the identifier is rebuilt from it, e.g.
        /// an identifier prototype default "a.b" with UUID "U" gives "a.b.U".
        /// </summary>
        public Payload(PFMDomain domainPrototype, Profile profile, String uuidString) : this(domainPrototype, profile, (Dictionary<String, Object>)null)
        {
            SetUUID(uuidString);
            this.ResetIdentifier();
        }

        /// <summary>
        /// File contents go into the domain's file-data subkey, and the file's last path component
        /// goes into its file-name subkey. Nothing is loaded when the domain names no data subkey
        /// or the payload lacks it.
        /// </summary>
        public static Payload PayloadWithFileUri(PFMDomain domainPrototype, Profile profile, String uuidString, Uri fileUri)
        {
            var payload = new Payload(domainPrototype, profile, uuidString);
            
            if (payload.DomainPrototype?.PayloadFileDataSubkeyName is String payloadFileDataSubkeyName
                && payload.PreferenceKeys.FirstOrDefault(((PreferenceKey preferenceKey) => preferenceKey.Prototype.Name == payloadFileDataSubkeyName)) is PreferenceKey payloadFileDataSubkey)
            {
                // The whole file is read into memory; exceptions from File.ReadAllBytes reach the
                // caller.
                byte[] fileData = File.ReadAllBytes(fileUri.LocalPath);

                // An empty file leaves both the data and the name subkeys untouched.
                if (fileData.Length > 0)
                {
                    payloadFileDataSubkey.Value = fileData;

                    if (payload.DomainPrototype.PayloadFileNameSubkeyName is String payloadFileNameSubkeyName
                        && payload.PreferenceKeys.FirstOrDefault(((PreferenceKey preferenceKey) => preferenceKey.Prototype.Name == payloadFileNameSubkeyName)) is PreferenceKey payloadFileNameSubkey)
                    {
                        payloadFileNameSubkey.Value = Path.GetFileName(fileUri.LocalPath);
                    }
                }
            }
            return payload;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Only empty values are filled; existing ones are kept. The UUID comes first because
        /// ResetIdentifier builds the identifier from the UUID value. The type becomes the domain
        /// string and the version becomes 1 as an Int64.
        /// </summary>
        public void AddMissingCommonKeys()
        {
            if (GetUUIDKey() is PreferenceKey UUIDKey)
            {
                if (UUIDKey.IsValueEmpty)
                {
                    ResetUUID();
                }
            }

            if (GetIdentifierKey() is PreferenceKey identifierKey)
            {
                if (identifierKey.IsValueEmpty)
                {
                    ResetIdentifier();
                }
            }

            // Type and version are looked up among top-level keys only, while UUID and identifier
            // go through the dotted-path lookup.
            if (GetCommonPayloadKey(GlobalConstants.CommonPayloadKeyNames.PayloadType) is PreferenceKey payloadTypeSubkey)
            {
                if (payloadTypeSubkey.IsValueEmpty)
                {
                    payloadTypeSubkey.Value = DomainPrototype.DomainString;
                }
            }

            if (GetCommonPayloadKey(GlobalConstants.CommonPayloadKeyNames.PayloadVersion) is PreferenceKey payloadVersionSubkey)
            {
                if (payloadVersionSubkey.IsValueEmpty)
                {
                    payloadVersionSubkey.Value = (Int64)1;
                }
            }
        }
        
        /// <summary>
        /// Writes each named key whose SerializableValues result is non-null, then the unfamiliar
        /// entries. Add throws on a name already written; for payloads from the dictionary
        /// constructor the leftovers exclude every prototype name, so no clash arises there.
        /// </summary>
        public Dictionary<String, Object> PayloadDictionary()
        {
            var payloadDictionary = new Dictionary<String, Object>();

            foreach (var preferenceKey in this.PreferenceKeys)
            {
                if (preferenceKey.SerializableValues() is Object serializableValue
                    && preferenceKey.Prototype.Name is String keyPrototypeName)
                {
                    payloadDictionary[keyPrototypeName] = serializableValue;
                }
            }
            
            this.UnfamiliarPreferenceKeys?.ToList().ForEach((pair) => payloadDictionary.Add(pair.Key, pair.Value));

            return payloadDictionary;
        }


        /// <summary>
        /// For each key, resolves every target path of its conditionals from the top level of this
        /// payload, then recurses into dictionary-kind and array-kind values so nested keys are
        /// wired too.
        /// </summary>
        internal void SetUpKeyConditionals(List<PreferenceKey> preferenceKeyArray)
        {
            foreach (var preferenceKey in preferenceKeyArray)
            {
                if (preferenceKey.Prototype.ConditionalPrototypes is List<NORSANEX.Manifests.Conditional> conditionalPrototypes)
                {
                    // Shared by all conditionals of one key, so each SetUpConditional call sees
                    // the paths of that conditional and of earlier ones; paths that resolve to
                    // nothing are left out.
                    Dictionary<String, PreferenceKey> dictionary = new Dictionary<String, PreferenceKey>();

                    foreach (var conditional in conditionalPrototypes)
                    {
                        foreach (var path in conditional.AllTargetPaths())
                        {
                            if (!dictionary.ContainsKey(path))
                            {
                                if (this.GetPreferenceKey(path) is PreferenceKey key)
                                {
                                    dictionary[path] = key;
                                }
                            }
                        }

                        preferenceKey.SetUpConditional(conditional, dictionary);
                    }
                }

                if (preferenceKey.Prototype.Kind == PFMKeyPrototype.Kinds.dictionary
                    && preferenceKey.Value is Dictionary<String, Object> preferenceKeyDictionary)
                {
                    List<PreferenceKey> subPreferenceKeyArray = preferenceKeyDictionary.Values.OfType<PreferenceKey>().ToList();
                    this.SetUpKeyConditionals(subPreferenceKeyArray);
                }

                if (preferenceKey.Prototype.Kind == PFMKeyPrototype.Kinds.array
                    && preferenceKey.Value is IEnumerable<PreferenceKey> preferenceKeyArraySubkeys)
                {
                    this.SetUpKeyConditionals(preferenceKeyArraySubkeys.ToList());
                }
            }
        }

        /// <summary>
        /// Each dot marks one level, so "A.B" finds key B inside the dictionary value of key A. An
        /// empty path or one starting with a dot returns null.
        /// </summary>
        public PreferenceKey GetPreferenceKey(String keyPath)
        {
            List<String> array = new List<String>(keyPath.Split('.'));
            if (array.Count == 0 || String.IsNullOrEmpty(array[0]))
            {
                return null;
            }

            return GetPreferenceSubkey(this.PreferenceKeys, array);
        }

        /// <summary>
        /// Matches the first segment by prototype name, taking the first match when names repeat.
        /// With more segments left, the key must be dictionary-kind with a non-empty dictionary
        /// value, and the search continues on its PreferenceKey values. Array-kind keys are not
        /// descended, so a path through an array returns null.
        /// </summary>
        private PreferenceKey GetPreferenceSubkey(List<PreferenceKey> subkeys, List<String> keyPathArray)
        {
            if (keyPathArray.FirstOrDefault() is String keyNameToLookUp)
            {
                if (subkeys.FirstOrDefault(comparedPreferenceKey => comparedPreferenceKey.Prototype.Name == keyNameToLookUp) is PreferenceKey preferenceKey)
                {
                    if (keyPathArray.Count() > 1)
                    {
                        if (preferenceKey.Prototype.Kind == PFMKeyPrototype.Kinds.dictionary
                            && preferenceKey.Value is Dictionary<String, Object> subkeyDictionary
                            && subkeyDictionary.Count() > 0
                            && subkeyDictionary.Values.OfType<PreferenceKey>().ToList() is List<PreferenceKey> subSubkeys)
                        {
                            var strippedArray = new List<String>(keyPathArray);
                            strippedArray.RemoveAt(0);
                            return GetPreferenceSubkey(subSubkeys, strippedArray);
                        }

                        return null;
                    }

                    return preferenceKey;
                }
            }

            return null;
        }

        public PreferenceKey GetUUIDKey()
        {
            return GetPreferenceKey(GlobalConstants.CommonPayloadKeyNames.PayloadUUID);
        }

        public PreferenceKey GetIdentifierKey()
        {
            return GetPreferenceKey(GlobalConstants.CommonPayloadKeyNames.PayloadIdentifier);
        }

        public PreferenceKey GetDisplayNameKey()
        {
            return GetPreferenceKey(GlobalConstants.CommonPayloadKeyNames.PayloadDisplayName);
        }

        /// <summary>
        /// Searches only top-level keys and does no dot splitting.
        /// </summary>
        public PreferenceKey GetCommonPayloadKey(String commonKeyName)
        {
            return this.PreferenceKeys.FirstOrDefault(preferenceKey => preferenceKey.Prototype.Name == commonKeyName);
        }



        /// <summary>
        /// The profile supplies the new UUID; the result is null without a profile or without a
        /// UUID key, and in the latter case a UUID has still been requested from the profile.
        /// </summary>
        public String ResetUUID()
        {
            if (this.Profile is Profile profile)
            {
                String uuid = profile.GetNewPayloadUUID();
                if (SetUUID(uuid))
                {
                    return uuid;
                }
            }

            return null;
        }

        private Boolean SetUUID(String uuid)
        {
            if (GetUUIDKey() is PreferenceKey UUIDKey)
            {
                UUIDKey.Value = uuid;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The base is the UUID key's string value, or a fresh profile UUID that is not stored back
        /// into the UUID key. The general-configuration domain gets the Utilities prefix; other
        /// domains get the identifier prototype's default, a dot and the UUID, or the UUID alone.
        /// Nothing changes without an identifier key or any UUID.
        /// </summary>
        public void ResetIdentifier()
        {
            if (GetIdentifierKey() is PreferenceKey identifierKey
                && (GetUUIDKey()?.Value as String ?? this.Profile?.GetNewPayloadUUID()) is String uuidString)
            {
                String newPayloadIdentifier;

                if (DomainPrototype.DomainString == NORSANEX.Manifests.GlobalConstants.GeneralConfigurationDomainString)
                {
                    newPayloadIdentifier = Utilities.PrependPayloadIdentifierPrefix(uuidString);
                }
                else
                {
                    if (GetIdentifierKey()?.Prototype.DefaultValue is String defaultValue)
                    {
                        newPayloadIdentifier = $"{defaultValue}.{uuidString}";
                    }
                    else
                    {
                        newPayloadIdentifier = uuidString;
                    }
                }

                identifierKey.Value = newPayloadIdentifier;
            }
        }

        /// <summary>
        /// The map goes from old identifier to new. Only keys whose prototype declares payload
        /// references are rewritten, and only on an exact whole-string match. Arrays are searched
        /// when the value is any enumerable collection.
        /// </summary>
        public void ReplaceIdentifierReferences(Dictionary<String, String> map, List<PreferenceKey> preferenceKeys = null)
        {
            // Null means start from the top-level keys; recursive calls pass nested lists.
            var keys = preferenceKeys ?? this.PreferenceKeys;

            foreach (var preferenceKey in keys)
            {
                if (preferenceKey.Prototype.PayloadReference?.Count() > 0)
                {
                    if (preferenceKey.Value is String stringValue
                        && map.TryGetValue(stringValue, out String newValue))
                    {
                        preferenceKey.Value = newValue;
                    }
                }

                // Only PreferenceKey elements of the array are visited; other elements are skipped
                // by OfType.
                if (preferenceKey.Prototype.Kind == PFMKeyPrototype.Kinds.array
                    && preferenceKey.Value is System.Collections.IEnumerable subArray)
                {
                    this.ReplaceIdentifierReferences(map, subArray.OfType<PreferenceKey>().ToList());
                }

                if (preferenceKey.Prototype.Kind == PFMKeyPrototype.Kinds.dictionary
                    && preferenceKey.Value is Dictionary<String, Object> subDictionary)
                {
                    this.ReplaceIdentifierReferences(map, subDictionary.Values.OfType<PreferenceKey>().ToList());
                }
            }
        }

        public enum MCXMode
        {
            mcxForce,
            mcxSetOnce,
        }

        /// <summary>
        /// Expects PayloadContent to map bundle IDs to keys whose values map mode names to keys
        /// holding a BindingList of keys, each with an "mcx_preference_settings" dictionary key.
        /// Returns one tuple per list element. Any malformed bundle, empty mode map, empty list or
        /// missing settings makes the whole result empty, discarding tuples already collected.
        /// </summary>
        public List<(PreferenceKey, String, MCXMode)> GetMCXCompatiblePreferenceKeys()
        {
            if (PreferenceKeys.FirstOrDefault(preferenceKey => preferenceKey.Prototype.Name == "PayloadContent") is PreferenceKey parentPreferenceKey
                && parentPreferenceKey.Value is Dictionary<String, Object> dictionary)
            {
                    var returnArray = new List<(PreferenceKey, String, MCXMode)>();

                    foreach (var pair in dictionary.CompactMapValues<String, Object, PreferenceKey>((pair => pair.Value as PreferenceKey)))
                    {
                        var bundleID = pair.Key;

                        if (!(pair.Value.Value is Dictionary<String, Object> payloadContentPreferenceKeys))
                        {
                            return new List<(PreferenceKey, String, MCXMode)>();
                        }

                        // Unknown mode names and malformed mode entries make the selector return
                        // null. ToDictionary cannot see duplicate modes, because the source keys
                        // are unique and each mode name maps to one mode.
                        var mcxModelessPayloadKeys = payloadContentPreferenceKeys.CompactMap<String, Object, KeyValuePair<MCXMode, List<PreferenceKey>>>((mcxModePair) =>
                        {
                            MCXMode mcxMode;

                            switch (mcxModePair.Key)
                            {
                                case "Set-Once":
                                    mcxMode = MCXMode.mcxSetOnce;
                                    break;
                                case "Forced":
                                    mcxMode = MCXMode.mcxForce;
                                    break;
                                default:
                                    return null;
                            };

                            // The value must be a BindingList<PreferenceKey>; any other collection
                            // type is treated as malformed.
                            if (!(mcxModePair.Value is PreferenceKey mcxPreferenceKey
                                && mcxPreferenceKey.Value is BindingList<PreferenceKey> payloadContentPreferenceKeyArray))
                            {
                                return null;
                            }

                            var payloadContentPreferenceKeyList = payloadContentPreferenceKeyArray.OfType<PreferenceKey>().ToList();

                            return new KeyValuePair<MCXMode, List<PreferenceKey>>(mcxMode ,payloadContentPreferenceKeyList);
                        }).ToDictionary(mcxModePair => mcxModePair.Key, mcxModePair => mcxModePair.Value);

                        if (mcxModelessPayloadKeys.Count == 0)
                        {
                            return new List<(PreferenceKey, String, MCXMode)>();
                        }

                        foreach (var pairMCXMode in mcxModelessPayloadKeys)
                        {
                            if (pairMCXMode.Value.Count == 0)
                            {
                                return new List<(PreferenceKey, String, MCXMode)>();
                            }

                            foreach (var preferenceKey in pairMCXMode.Value)
                            {
                                var key = (preferenceKey.Value as Dictionary<String, Object>)?.Get("mcx_preference_settings") as PreferenceKey;

                                if (key is null
                                    || !(key.Value is Dictionary<String, Object>))
                                {
                                    return new List<(PreferenceKey, String, MCXMode)>();
                                }

                                // The tuple holds the settings key itself, whose value the
                                // dictionary constructor later replaces with expanded subkeys.
                                returnArray.Add((key, bundleID, pairMCXMode.Key));
                            }
                        }
                    }
                    return returnArray;
            }

            return new List<(PreferenceKey, String, MCXMode)>();
        }
        #endregion

        /// <summary>
        /// Only top-level keys are called here, each with true as the argument; any descent into
        /// nested keys is left to PreferenceKey.
        /// </summary>
        public void LinkPayloadReferences()
        {
            foreach (var preferenceKey in this.PreferenceKeys)
            {
                preferenceKey.LinkPayloadReferences(true);
            }
        }
    }
}
