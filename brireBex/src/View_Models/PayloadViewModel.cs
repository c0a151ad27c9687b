/*
 * Wraps one profile setting domain for display and editing, in one of two shapes. In the general
 * shape the keys come straight from a Payload. In the managed-client (MCX) shape the keys live in
 * a PreferenceSettings dictionary nested inside a managed-preferences payload, along the chain
 * PayloadContent dictionary, per-domain modes dictionary, per-mode array, array item,
 * PreferenceSettings, with each level linked to the one above through ParentKey. Setting MCXMode
 * moves the settings between shapes or between the forced and set-once arrays. Later removal and
 * migration walk that ParentKey chain upward. Descriptors identify and rebuild view models from a
 * payload, and the serializers export PayloadDictionary as a plist, JSON or a defaults script.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Claunia.PropertyList;
using Functional;
using NORSANEX.Manifests;
using NORSANEX.Manifests.Extensions;
using static NORSANEX.Manifests.SupportedOSes;
using brireBex.Model;
using brireBex.Prototype;
using Payload = brireBex.Model.Payload;
using Profile = brireBex.Model.Profile;
using NORSANEX.DefaultsGenerator;
using brireBex.Helpers;
using static brireBex.Model.Payload;

namespace brireBex.View_Models
{
    /// <summary>
    /// In the general shape Payload is set, MCXMode is null and MCXPreferenceSettingsKey is null.
    /// In the MCX shape Payload is null and MCXPreferenceSettingsKey is set. The constructors and
    /// the transition methods switch these fields together so that OriginatingPayload and profile
    /// stay resolvable.
    /// </summary>
    public class PayloadViewModel: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        
        public PFMDomain DomainPrototype { get; }
        public List<PreferenceKey> PreferenceKeys { get; private set; }

        private PreferenceKey? payloadDisplayNameKey;

        /// <summary>
        /// Set only by the constructors and by the transitions. Each change raises
        /// DisplayNameEditable and DisplayName too, because both are computed from this key.
        /// </summary>
        public PreferenceKey? PayloadDisplayNameKey
        {
            get => payloadDisplayNameKey;
            private set
            {
                payloadDisplayNameKey = value;
                
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PayloadDisplayNameKey)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayNameEditable)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName)));
            }
        }

        /// <summary>
        /// True only inside the bodies of ApplyMCXModeToProfile, MigrateMCXPayload and
        /// ConvertPayloadToGeneralPayload, after their guard checks have passed. An early return
        /// leaves it unchanged.
        /// </summary>
        public bool InTransition { get; private set; }

        /// <summary>
        /// Null in the MCX shape, where Payload is null, and whenever the payload holds no
        /// unfamiliar keys.
        /// </summary>
        public List<string>? UnfamiliarPreferenceKeyNames => Payload?.UnfamiliarPreferenceKeys?.Keys.ToList();

        /// <summary>
        /// In the MCX shape this resolves through MCXPreferenceSettingsKey.Payload, so it is the
        /// profile of the managed-preferences payload that holds the settings. It becomes null once
        /// that key is cleared.
        /// </summary>
        public Model.Profile? profile => OriginatingPayload?.Profile;

        private MCXMode? mcxMode;

        /// <summary>
        /// Assigning does not write the field directly. ApplyNewMCXMode changes mcxMode only when a
        /// transition gets past all of its lookups, so an assignment can leave the mode unchanged.
        /// </summary>
        public MCXMode? MCXMode
        {
            get => mcxMode;
            set => ApplyNewMCXMode(value);
        }

        public PreferenceKey? MCXPreferenceSettingsKey { get; private set; }
        /// <summary>
        /// Null in the general shape, which lets a view hide the managed-client label.
        /// </summary>
        public string? MCXModeText => MCXMode switch
        {
            Model.Payload.MCXMode.mcxForce => "Managed Client: Forced",
            Model.Payload.MCXMode.mcxSetOnce => "Managed Client: Set-Once",
            _ => null
        };

        public Payload? OriginatingPayload => MCXMode.HasValue ? MCXPreferenceSettingsKey?.Payload : Payload;
        public string DisplayName
        {
            // In the MCX shape the domain title is always shown. In the general shape the
            // PayloadDisplayName value is used when it is a string, then the title, then an empty
            // string.
            get => MCXMode.HasValue ? DomainPrototype.Title ?? "" : (PayloadDisplayNameKey?.Value as string ?? DomainPrototype.Title ?? "");
            set
            {
                // Edits are dropped in the MCX shape and when the payload has no
                // PayloadDisplayName key, which matches DisplayNameEditable being false.
                if (MCXMode.HasValue)
                {
                    return;
                }

                if (PayloadDisplayNameKey != null)
                {
                    PayloadDisplayNameKey.Value = value;
                }
            }
        }

        public bool DisplayNameEditable => PayloadDisplayNameKey != null;
        public bool ShouldShowHeader => DomainPrototype.DomainCategory != default;
        /// <summary>
        /// The general configuration domain is always excluded. Otherwise a domain qualifies when
        /// it is not interpreted and supports macOS, or when it is unfamiliar; an unfamiliar domain
        /// qualifies even if it is interpreted.
        /// </summary>
        public bool ManagedClientConversionPossible =>
            DomainPrototype.DomainString != GlobalConstants.GeneralConfigurationDomainString
            && (!DomainPrototype.IsInterpreted && (DomainPrototype.SupportedOSes?.Supports(Models.macOS) ?? false)
                || DomainPrototype.IsUnfamiliar);

        public Payload? Payload { get; private set; }

        /// <summary>
        /// Builds the general shape from an existing payload and shares that payload's key list
        /// rather than copying it.
        /// </summary>
        public PayloadViewModel(Payload payload)
        {
            DomainPrototype = payload.DomainPrototype;
            Payload = payload;
            mcxMode = null;
            PreferenceKeys = payload.PreferenceKeys;
            payloadDisplayNameKey = payload.GetCommonPayloadKey(GlobalConstants.CommonPayloadKeyNames.PayloadDisplayName);
            // The header shows the name, so an edit of the name field reaches it too.
            if (payloadDisplayNameKey != null)
                payloadDisplayNameKey.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(PreferenceKey.Value)) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName))); };
            // Subscribes so that a change to the payload's unfamiliar keys refreshes
            // UnfamiliarPreferenceKeyNames.
            payload.PropertyChanged += Payload_PropertyChanged;
        }

        /// <summary>
        /// Builds the MCX shape around an existing PreferenceSettings key. The keys shown are the
        /// PreferenceKey values of that key's dictionary; non-key values are ignored.
        /// </summary>
        public PayloadViewModel(PFMDomain wrappedDomainPrototype, MCXMode mcxMode, PreferenceKey mcxPreferenceSettingsKey)
        {
            DomainPrototype = wrappedDomainPrototype;
            Payload = null;
            this.mcxMode = mcxMode;

            if (mcxPreferenceSettingsKey.Value is Dictionary<string, dynamic?> mcxPreferenceSettingsDictionary)
            {
                var preferenceKeys = mcxPreferenceSettingsDictionary.Values.ToList().OfType<PreferenceKey>().ToList();

                // Walking the prototypes backwards and moving each match to the front leaves the
                // known keys in prototype order, followed by the unmatched keys in their original
                // order. Example: prototypes A, B, C and keys X, C, A. C gives C, X, A; B has no
                // match; A gives A, C, X.
                foreach (var prototype in DomainPrototype.KeyPrototypes.AsEnumerable().Reverse())
                {
                    if (preferenceKeys.FirstOrDefault(preferenceKey => preferenceKey.Prototype.Name == prototype.Name) is { } foundKey)
                    {
                        preferenceKeys.Remove(foundKey);
                        preferenceKeys.Insert(0, foundKey);
                    }
                }
                
                PreferenceKeys = preferenceKeys;
            }
            else
            {
                // A settings key whose value is not a dictionary yields an empty key list rather
                // than a null one.
                PreferenceKeys = new List<PreferenceKey>();
            }

            MCXPreferenceSettingsKey = mcxPreferenceSettingsKey;
            // No display name key exists in the MCX shape, so the name is not editable.
            payloadDisplayNameKey = null;
        }

        /// <summary>
        /// Does nothing in the MCX shape, where Payload is null.
        /// </summary>
        public void RemoveUnfamiliarPreferenceKeys()
        {
            if (Payload != null)
            {
                Payload.UnfamiliarPreferenceKeys = null;
            }
        }
        
        private void Payload_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only the unfamiliar-keys property is forwarded, re-raised under this view model's
            // property name so that bound lists refresh.
            if (e.PropertyName == nameof(Payload.UnfamiliarPreferenceKeys))
            {
                PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(nameof(UnfamiliarPreferenceKeyNames)));
            }
        }

        /// <summary>
        /// The modes must match first. In the general shape a descriptor matches by payload (==).
        /// In the MCX shape it must name the same domain string and the same settings key. A
        /// general view model therefore never matches an MCX descriptor, and the reverse also
        /// holds.
        /// </summary>
        public bool IsDescribedBy(Descriptor descriptor)
        {
            return descriptor.MCXMode == MCXMode && MCXMode switch
            {
                null => Payload == descriptor.Payload,
                _ => DomainPrototype.DomainString == descriptor.DomainString && MCXPreferenceSettingsKey == descriptor.MCXPreferencesKey
            };
        }
        
        public bool CanExportAsPlist => DomainPrototype.DomainCategory != default;
        
        /// <summary>
        /// Operator precedence groups this as (category set and not interpreted and supports macOS)
        /// or unfamiliar. An unfamiliar domain can therefore be exported as a script even with a
        /// default category.
        /// </summary>
        public bool CanExportAsScript => DomainPrototype.DomainCategory != default
                                             && !DomainPrototype.IsInterpreted && (DomainPrototype.SupportedOSes?.Supports(Models.macOS) ?? false)
                                             || DomainPrototype.IsUnfamiliar;
        public bool IsNotMCX => MCXMode == null;
        public bool IsMCXModeForced => MCXMode is Model.Payload.MCXMode.mcxForce;
        public bool IsMCXModeSetOnce => MCXMode is Model.Payload.MCXMode.mcxSetOnce;
        
        /// <summary>
        /// With no predicate every key gets its default. Otherwise only keys for which the
        /// predicate returns true are reset.
        /// </summary>
        public void PopulateDefaultValues(Func<PreferenceKey, bool>? predicate = null)
        {
            foreach (var key in PreferenceKeys)
            {
                if (predicate?.Invoke(key) ?? true)
                {
                    key.SetDefaultValue();
                }
            }
        }

        /// <summary>
        /// Identifies a view model without building it. MCX descriptors carry the settings key, the
        /// domain string and the mode with a null payload; general descriptors carry only the
        /// payload.
        /// </summary>
        public struct Descriptor
        {
            public PreferenceKey? MCXPreferencesKey { get; }
            public string? DomainString { get; }
            public Payload.MCXMode? MCXMode { get; }
            public Payload? Payload { get; }

            public Descriptor(
                PreferenceKey? mcxPreferencesKey,
                string? domainString, Payload.MCXMode? mcxMode,
                Payload? payload)
            {
                MCXPreferencesKey = mcxPreferencesKey;
                DomainString = domainString;
                MCXMode = mcxMode;
                Payload = payload;
            }

            /// <summary>
            /// The MCX branch needs all three MCX fields plus a domain manager reached through the
            /// key's payload and profile. It reuses the profile's prototype for the domain if one
            /// exists, else makes an ad hoc prototype from the domain string. Failing that, a
            /// payload gives a general view model, and with neither it returns null.
            /// </summary>
            public PayloadViewModel? NewPayloadViewModel() =>
                MCXPreferencesKey is { } preferencesKey && DomainString is { } unwrappedDomainString && MCXMode is { } unwrappedMCXMode
                && preferencesKey.Payload?.Profile?.DomainManager is { } domainManager
                    ? domainManager.DomainsArray().FirstOrDefault(domain => domain.DomainString == unwrappedDomainString) is { } alreadyInProfileDomain
                        ? new PayloadViewModel(alreadyInProfileDomain, unwrappedMCXMode, preferencesKey)
                        : new PayloadViewModel(
                            PFMDomain.NewAdHocFromDomainString(unwrappedDomainString),
                            unwrappedMCXMode, preferencesKey)
                    : Payload is { } unwrappedPayload
                      ? new PayloadViewModel(unwrappedPayload)
                      : null;
        }

        /// <summary>
        /// A managed-preferences payload yields one descriptor per MCX-compatible key, using the
        /// tuple order key, domain string, mode. Any payload that yields none, including a managed
        /// one with no compatible keys, is described as a single general entry.
        /// </summary>
        public static List<Descriptor> PayloadViewModelDescriptorsFromPayload(Model.Payload payload)
        {
            var descriptors = new List<Descriptor>();

            if (payload.DomainPrototype.DomainString == GlobalConstants.ManagedPreferencesDomainString)
            {
                descriptors = payload.GetMCXCompatiblePreferenceKeys().Map(serie =>
                    new Descriptor(serie.Item1, serie.Item2, serie.Item3, null));
            }

            if (descriptors.Count == 0)
            {
                descriptors.Add(new Descriptor(null, null, null, payload));
            }

            return descriptors;
        }

        /// <summary>
        /// One candidate place in a managed-preferences payload to put new MCX settings. The score
        /// counts how many levels already exist: 3 when the mode array for this domain exists, 2
        /// when only the domain's modes dictionary exists, and 1 when only PayloadContent exists.
        /// </summary>
        struct MCXPreferencesLocation
        {
            public PreferenceKey PayloadContentKey { get; }
            public PreferenceKey? MCXModesDictionaryKey { get; set; }
            public PreferenceKey? MCXModeArrayKey { get; set; }
            public int LocationScore => MCXModeArrayKey != null ? 3 : (MCXModesDictionaryKey != null ? 2 : 1);
            
            public MCXPreferencesLocation(PreferenceKey payloadContentKey)
            {
                PayloadContentKey = payloadContentKey;
                MCXModesDictionaryKey = null;
                MCXModeArrayKey = null;
            }
        }
        
        /// <summary>
        /// Three transitions are possible: none to a mode applies MCX, one mode to another
        /// migrates, and a mode to none converts back, which requires a profile. Setting the same
        /// mode, null to null, or null with no profile does nothing.
        /// </summary>
        public void ApplyNewMCXMode(MCXMode? newMode) {
            switch (mcxMode) {
                case null when newMode.HasValue:
                    ApplyMCXModeToProfile(newMode.Value);
                    break;
                case not null when newMode.HasValue && newMode != MCXMode:
                    MigrateMCXPayload(newMode.Value, MCXMode!.Value);
                    break;
                case not null when newMode == null && profile != null:
                    ConvertPayloadToGeneralPayload();
                    break;
            }
        }

        // newMode is non-null
        private void ApplyMCXModeToProfile(MCXMode newMode) {
            // Requires the general shape. Every lookup below that fails returns before anything is
            // changed, so the profile is modified only once the whole prototype chain for the new
            // mode is found.
            var originalDomainString = Payload?.DomainPrototype.DomainString;
            if (originalDomainString == null) {
                return;
            }
            if (profile is not { } unwrappedProfile) {
                return;
            }

            if (unwrappedProfile.DomainManager.GetDomain(GlobalConstants.ManagedPreferencesDomainString) is not { } managedPreferencesDomainPrototype) {
                return;
            }
            
            if (managedPreferencesDomainPrototype.KeyPrototypes.FirstOrDefault(prototype => prototype.Name == GlobalConstants.CommonPayloadKeyNames.PayloadContent) is not { } payloadContentKeyPrototype) {
                return;
            }

            // The "{{value}}" subkey is the wildcard entry under PayloadContent that stands for
            // any domain name, and its subkeys are the per-mode arrays.
            if (payloadContentKeyPrototype.Subkeys?.FirstOrDefault(subkey => subkey.Name == "{{value}}") is not { } wildcardSubkeyPrototype) {
                return;
            }

            // The mode's string form names both the mode array prototype and the entry in the
            // modes dictionary, so a mode without a mapping cannot be placed.
            if (!Payload.MCXModeStringRepresentationMap.TryGetValue(newMode, out var newModeStringRepresentation)) {
                return;
            }

            if (wildcardSubkeyPrototype.Subkeys?.FirstOrDefault(subkey => subkey.Name == newModeStringRepresentation) is not { } mcxModeSubkeyPrototype) {
                return;
            }

            // The mode array prototype's first subkey is taken as the prototype of one array item.
            if (mcxModeSubkeyPrototype.Subkeys?.FirstOrDefault() is not { } mcxPreferenceSettingsModeArrayItemPrototype) {
                return;
            }

            if (mcxPreferenceSettingsModeArrayItemPrototype.Subkeys?.FirstOrDefault(subkey => subkey.Name == GlobalConstants.ManagedClientPreferences.PreferenceSettings) is not { } mcxPreferenceSettingsKeyPrototype) {
                return;
            }

            // Every managed-preferences payload in the profile that has a PayloadContent key
            // becomes a candidate, scored by how much of this domain's nesting it already
            // contains.
            var mcxPreferencesLocations = new List<MCXPreferencesLocation>();

            foreach (var configurationPayload in unwrappedProfile.ConfigurationPayloads)
            {
                if (configurationPayload.DomainPrototype.DomainString != GlobalConstants.ManagedPreferencesDomainString)
                {
                    continue;
                }

                if (configurationPayload.PreferenceKeys.FirstOrDefault(preferenceKey => preferenceKey.Prototype.Name == GlobalConstants.CommonPayloadKeyNames.PayloadContent) is not { } payloadContentKey)
                {
                    continue;
                }

                var mcxModesDictionaryKeyLocation = new MCXPreferencesLocation(payloadContentKey);

                // When PayloadContent is not a dictionary, or has no PreferenceKey entry for this
                // domain, the candidate stops at score 1.
                if (payloadContentKey.Value is not Dictionary<string, dynamic?> payloadContentKeyDictionaryValue
                    || !payloadContentKeyDictionaryValue.TryGetValue(originalDomainString, out var existingMCXModesDictionaryKey)
                    || existingMCXModesDictionaryKey is not PreferenceKey mcxModesDictionaryKey)
                {
                    mcxPreferencesLocations.Add(mcxModesDictionaryKeyLocation);
                    continue;
                }
                
                mcxModesDictionaryKeyLocation.MCXModesDictionaryKey = mcxModesDictionaryKey;

                // When the domain entry exists but has no PreferenceKey array for the new mode,
                // the candidate stops at score 2.
                if (mcxModesDictionaryKey.Value is not Dictionary<string, dynamic?> mcxModesDictionaryKeyDictionaryValue
                    || !mcxModesDictionaryKeyDictionaryValue.TryGetValue(newModeStringRepresentation, out var existingMCXPayloadContentKeysArrayKey)
                    || existingMCXPayloadContentKeysArrayKey is not PreferenceKey mcxAppliedPayloadContentKeysArrayKey)
                {
                    mcxPreferencesLocations.Add(mcxModesDictionaryKeyLocation);
                    continue;
                }

                mcxModesDictionaryKeyLocation.MCXModeArrayKey = mcxAppliedPayloadContentKeysArrayKey;
                mcxPreferencesLocations.Add(mcxModesDictionaryKeyLocation);
            }

            // OrderByDescending is a stable sort, so among equal scores the payload that comes
            // first in ConfigurationPayloads wins. Example: scores 2, 3, 3 pick the second
            // payload. An empty list gives null, which later creates a new managed payload.
            var sortedMCXPreferencesLocations = mcxPreferencesLocations.OrderByDescending(location => location.LocationScore).ToList();
            var bestMCXPreferencesLocation = sortedMCXPreferencesLocations.Count > 0 ? sortedMCXPreferencesLocations[0] as MCXPreferencesLocation? : null;
            
            // Keys whose names are common payload keys stay out of the PreferenceSettings. All
            // other keys, including unnamed ones, move into it.
            var preferenceKeysToKeep = new List<PreferenceKey>();
            var preferenceKeysToAdd = new List<PreferenceKey>();

            foreach(var preferenceKey in PreferenceKeys) {
                if (preferenceKey.Prototype.Name is {} preferenceKeyName) {
                    if (GlobalConstants.CommonPayloadKeyNames.AllCases.Contains(preferenceKeyName)) {
                        preferenceKeysToKeep.Add(preferenceKey);
                    } else {
                        preferenceKeysToAdd.Add(preferenceKey);
                    }
                } else {
                    preferenceKeysToAdd.Add(preferenceKey);
                }
            }

            PreferenceKey mcxPreferenceSettings;

            // For an unfamiliar domain the settings value is the raw unfamiliar-key dictionary, or
            // an empty one, instead of a dictionary of PreferenceKeys.
            if(DomainPrototype.IsUnfamiliar) {
                var preferenceSettingsValue = Payload?.UnfamiliarPreferenceKeys ?? new Dictionary<string, dynamic?>();
                mcxPreferenceSettings = new PreferenceKey(mcxPreferenceSettingsKeyPrototype,
                    preferenceSettingsValue);
            } else {
                var preferenceSettingsValue = PreferenceKeyDictionary(preferenceKeysToAdd);
                mcxPreferenceSettings = new PreferenceKey(mcxPreferenceSettingsKeyPrototype, preferenceSettingsValue);
            }
            var mcxPayloadDictionaryValue = new Dictionary<string, dynamic?> {
                { GlobalConstants.ManagedClientPreferences.PreferenceSettings, mcxPreferenceSettings }
            };
            // The array item wraps the settings under the PreferenceSettings name, and the
            // settings key points up to it.
            var mcxPayloadKey = new PreferenceKey(mcxPreferenceSettingsModeArrayItemPrototype, mcxPayloadDictionaryValue);
            mcxPreferenceSettings.ParentKey = mcxPayloadKey;

            // Only set-once entries get a timestamp, set to the current UTC time and only when the
            // item prototype defines that subkey.
            if (newMode == Payload.MCXMode.mcxSetOnce) {
                if (mcxPreferenceSettingsModeArrayItemPrototype.Subkeys?.FirstOrDefault(subkey => subkey.Name == GlobalConstants.ManagedClientPreferences.MCXDataTimestamp) is {} timestampKeyPrototype) {
                    var timestampKeyValue = DateTime.UtcNow as dynamic;
                    var timestampKey = new PreferenceKey(timestampKeyPrototype, timestampKeyValue, mcxPayloadKey);
                    mcxPayloadKey.SetDictionaryValueValue(timestampKey, GlobalConstants.ManagedClientPreferences.MCXDataTimestamp);
                }
            }
            
            // From here on the view model shows only the moved keys; the common payload keys are
            // no longer listed.
            PreferenceKeys = preferenceKeysToAdd;

            InTransition = true;
            // This must run before Payload is cleared and the mode is set, because
            // RemoveGeneralPayload reaches the profile through Payload while MCXMode is still
            // null.
            RemoveGeneralPayload();

            Payload = null;
            PayloadDisplayNameKey = null;
            mcxMode = newMode;
            
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MCXModeText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNotMCX)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMCXModeForced)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMCXModeSetOnce)));
            
            // Assigned after the mode notifications, so profile and OriginatingPayload resolve
            // through the new settings key only from this point.
            MCXPreferenceSettingsKey = mcxPreferenceSettings;

            // The new item is attached at the best candidate, and any missing levels are built
            // from the bottom up. Score 3 appends to the existing array. Score 2 adds a new array
            // to the modes dictionary. Score 1 adds a new modes dictionary to PayloadContent. With
            // no candidate, a new managed-preferences payload is added to the profile.
            if (bestMCXPreferencesLocation?.MCXModeArrayKey is {} mcxModeArrayKey) {
                // MCX Arr Key exists
                // Modify Payload Array to add new item
                if (mcxModeArrayKey.Value is BindingList<PreferenceKey> arrayOfAppliedPayloadContent) {
                    arrayOfAppliedPayloadContent.Add(mcxPayloadKey);
                } else {
                    // An array key whose value is not a list is overwritten with a one-item list.
                    mcxModeArrayKey.Value = new BindingList<PreferenceKey>() { mcxPayloadKey };
                }

                mcxPayloadKey.ParentKey = mcxModeArrayKey;
            } else {
                // MCX Arr Key does not exist
                var arrayOfAppliedPayloadContent = new BindingList<PreferenceKey>() { mcxPayloadKey };
                var mcxArrayKey = new PreferenceKey(mcxModeSubkeyPrototype, arrayOfAppliedPayloadContent);
                mcxPayloadKey.ParentKey = mcxArrayKey;

                if (bestMCXPreferencesLocation?.MCXModesDictionaryKey is {} mcxModesDictionaryKey) {
                    // MCX Dictionary Key exists
                    // Modify dictionary to add new array
                    if (mcxModesDictionaryKey.Value is Dictionary<string, dynamic?>) {
                        mcxModesDictionaryKey.SetDictionaryValueValue(mcxArrayKey, newModeStringRepresentation);
                    } else {
                        // A modes dictionary key whose value is not a dictionary is replaced
                        // outright, so any non-dictionary content it held is lost.
                        mcxModesDictionaryKey.Value = new Dictionary<string, dynamic?>() {
                            { newModeStringRepresentation, mcxArrayKey }
                        };
                    }
                    mcxArrayKey.ParentKey = mcxModesDictionaryKey;
                } else {
                    // MCX Dictionary Key does not exist
                    var mcxModeDictionaryValue = new Dictionary<string, dynamic?>() {
                        { newModeStringRepresentation, mcxArrayKey }
                    };
                    var newMCXModesDictionaryKey = new PreferenceKey(wildcardSubkeyPrototype, mcxModeDictionaryValue);
                    mcxArrayKey.ParentKey = newMCXModesDictionaryKey;

                    if (bestMCXPreferencesLocation?.PayloadContentKey is {} payloadContentKey) {
                        // PayloadContent Key exists
                        // Modify PayloadContent Key dictionary to add new mcx type entry
                        if (payloadContentKey.Value is Dictionary<string, dynamic?>) {
                            payloadContentKey.SetDictionaryValueValue(newMCXModesDictionaryKey, originalDomainString);
                        } else {
                            payloadContentKey.Value = new Dictionary<string, dynamic?>() {
                                { originalDomainString, newMCXModesDictionaryKey }
                            };
                        }
                        newMCXModesDictionaryKey.ParentKey = payloadContentKey;
                    } else {
                        // PayloadContent Key does not exist
                        // Make new payload
                        var payloadContentDictionaryValue = new Dictionary<string, dynamic?>() {
                            { originalDomainString, newMCXModesDictionaryKey }
                        };
                        var newPayloadContentKey = new PreferenceKey(payloadContentKeyPrototype, payloadContentDictionaryValue);
                        newMCXModesDictionaryKey.ParentKey = newPayloadContentKey;
                        // The new managed payload holds only PayloadContent; it is added to the
                        // profile last, after its whole tree has been linked.
                        var managedPayload = new Payload(managedPreferencesDomainPrototype, new List<PreferenceKey>() { newPayloadContentKey }, unwrappedProfile);
                        
                        unwrappedProfile.AddPayload(managedPayload);
                    }
                }
            }

            InTransition = false;
        }
        
        /// <summary>
        /// Moves this entry from the old mode's array to the new mode's array under the same modes
        /// dictionary. It first walks three ParentKey steps up from the settings key (array item,
        /// then array, then modes dictionary), and any missing link or unexpected value type
        /// returns before any change.
        /// </summary>
        private void MigrateMCXPayload(MCXMode newMode, MCXMode oldMode) {
            
            const string preferenceSettings = GlobalConstants.ManagedClientPreferences.PreferenceSettings;

            var oldModePayloadContentKeyMaybe = MCXPreferenceSettingsKey?.ParentKey;
            if (oldModePayloadContentKeyMaybe == null) {return;}

            var oldModeArrayKeyMaybe = oldModePayloadContentKeyMaybe.ParentKey;
            if (oldModeArrayKeyMaybe == null) {return;}
            
            var oldModeDictionaryKeyMaybe = oldModeArrayKeyMaybe.ParentKey;
            if (oldModeDictionaryKeyMaybe == null) {return;}

            if (oldModeArrayKeyMaybe.Value is not BindingList<PreferenceKey> arrayOfAppliedPayloadContent) {return;}
            if (oldModeDictionaryKeyMaybe.Value is not Dictionary<string, dynamic?> oldModeDictionary) {return;}


            if (!Payload.MCXModeStringRepresentationMap.TryGetValue(newMode, out var newModeStringRepresentation)) {return;}

            // The prototype of the new mode's array is looked up among the subkeys of the existing
            // modes dictionary's prototype.
            if (oldModeDictionaryKeyMaybe.Prototype.Subkeys?.FirstOrDefault(subkey => subkey.Name == newModeStringRepresentation) is not {} newModeDictionaryKeyPrototype) {return;}

            if (newModeDictionaryKeyPrototype.Subkeys?.FirstOrDefault() is not {} newModeFirstSubkeyDictionaryKeyPrototype) {return;}
            if (newModeFirstSubkeyDictionaryKeyPrototype.Subkeys?.FirstOrDefault(subkey => subkey.Name == preferenceSettings) is not {} preferenceSettingsKeyPrototype) {return;}

            if (arrayOfAppliedPayloadContent.Count == 0) {return;}
            // The item must actually be in the old array; otherwise the chain is stale and nothing
            // is moved.
            if (!arrayOfAppliedPayloadContent.Contains(oldModePayloadContentKeyMaybe)) {return;}

            PreferenceKey destinationArrayKey;
            bool destinationKeyNeedsCheckIn;
            // An existing destination entry is reused only when its value is null or a list. Any
            // other value aborts the move.
            if (oldModeDictionary.TryGetValue(newModeStringRepresentation, out var existingDestinationArrayKey)
                && existingDestinationArrayKey is PreferenceKey existingDestinationArrayKeyPreferenceKey) {
                if (existingDestinationArrayKeyPreferenceKey.Value != null
                    && existingDestinationArrayKeyPreferenceKey.Value is not BindingList<PreferenceKey>) {
                    return;
                }

                destinationArrayKey = existingDestinationArrayKeyPreferenceKey;
                destinationKeyNeedsCheckIn = false;
            } else {
                // A missing destination array is created here, but it is registered in the modes
                // dictionary only after the move (see destinationKeyNeedsCheckIn).
                destinationArrayKey = new PreferenceKey(newModeDictionaryKeyPrototype, oldModeDictionaryKeyMaybe);
                destinationKeyNeedsCheckIn = true;
            }

            // The settings are rebuilt from the current PreferenceKeys into a new settings key,
            // which replaces the old one once the move is done.
            var mcxPreferenceSettingsDictionary = PreferenceKeyDictionary(PreferenceKeys);

            var mcxPreferenceSettings = new PreferenceKey(preferenceSettingsKeyPrototype, mcxPreferenceSettingsDictionary);

            var mcxPayloadDictionaryValue = new Dictionary<string, dynamic?> {
                { preferenceSettings, mcxPreferenceSettings }
            };
            var mcxPayloadKey = new PreferenceKey(newModeFirstSubkeyDictionaryKeyPrototype, mcxPayloadDictionaryValue);
            mcxPreferenceSettings.ParentKey = mcxPayloadKey;

            if (newMode == Payload.MCXMode.mcxSetOnce)
            {
                if (newModeFirstSubkeyDictionaryKeyPrototype.Subkeys?.FirstOrDefault(subkey => subkey.Name == GlobalConstants.ManagedClientPreferences.MCXDataTimestamp) is {} timestampKeyPrototype) {
                    var timestampKeyValue = DateTime.UtcNow as dynamic;
                    var timestampKey = new PreferenceKey(timestampKeyPrototype, timestampKeyValue, mcxPreferenceSettings);
                    mcxPayloadKey.SetDictionaryValueValue(timestampKey, GlobalConstants.ManagedClientPreferences.MCXDataTimestamp);
                }
            }

            InTransition = true;
            // When this is the old array's only item, the array value is set to null rather than
            // left as an empty list.
            if (arrayOfAppliedPayloadContent.Count == 1)
            {
                oldModeArrayKeyMaybe.Value = null;
            }
            else
            {
                arrayOfAppliedPayloadContent.Remove(oldModePayloadContentKeyMaybe);
            }

            mcxMode = newMode;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MCXModeText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNotMCX)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMCXModeForced)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMCXModeSetOnce)));
            
            MCXPreferenceSettingsKey = mcxPreferenceSettings;

            // A destination with a null value, whether new or reused, gets a fresh one-item list;
            // otherwise the item is appended.
            if (destinationArrayKey.Value == null) {
                destinationArrayKey.Value = new BindingList<PreferenceKey>() { mcxPayloadKey };
            } else {
                (destinationArrayKey.Value as BindingList<PreferenceKey>).Add(mcxPayloadKey);
            }
            mcxPayloadKey.ParentKey = destinationArrayKey;

            // Only a newly created array needs to be stored under the new mode's name; a reused
            // one is already in the modes dictionary.
            if (destinationKeyNeedsCheckIn) {
                oldModeDictionaryKeyMaybe.SetDictionaryValueValue(destinationArrayKey, newModeStringRepresentation);
                destinationArrayKey.ParentKey = oldModeDictionaryKeyMaybe;
            }
            
            InTransition = false;
        }

        private void ConvertPayloadToGeneralPayload() {
            // The profile is captured before MCXPreferenceSettingsKey is cleared, because after
            // that profile resolves through a null key.
            if (profile is not {} unwrappedProfile) { return; }
            
            Dictionary<string, dynamic?>? unfamiliarSettingsDictionary = null;
            // An unfamiliar domain converts back only when its settings dictionary holds raw
            // values and no PreferenceKey. That raw dictionary then seeds the new payload.
            if (DomainPrototype.IsUnfamiliar) {
                if (!(MCXPreferenceSettingsKey?.Value is Dictionary<string, dynamic?> mcxPreferenceSettings)) { return; }
                if (mcxPreferenceSettings.Values.OfType<PreferenceKey>().Count() != 0) { return; }
                unfamiliarSettingsDictionary = mcxPreferenceSettings;
            }

            InTransition = true;
            // RemoveMCXPayload walks up from MCXPreferenceSettingsKey, so it must run before the
            // key is set to null.
            RemoveMCXPayload();
            MCXPreferenceSettingsKey = null;

            mcxMode = null;
            
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MCXModeText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNotMCX)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMCXModeForced)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMCXModeSetOnce)));
            
            // Known domains reuse the keys shown in the MCX shape, while unfamiliar ones rebuild
            // the payload from the raw dictionary.
            var newPayload = unfamiliarSettingsDictionary != null
                ? new Payload(DomainPrototype, unwrappedProfile, unfamiliarSettingsDictionary, true)
                : new Payload(DomainPrototype, PreferenceKeys, unwrappedProfile);
            
            Payload = newPayload;
            unwrappedProfile.AddPayload(newPayload);
            // The key list and display name key are read back from the new payload, so edits
            // afterwards go to its keys.
            PreferenceKeys = newPayload.PreferenceKeys;
            PayloadDisplayNameKey = newPayload.GetCommonPayloadKey(GlobalConstants.CommonPayloadKeyNames.PayloadDisplayName);
            InTransition = false;
        }

        #region Operations
        
        /// <summary>
        /// Removes whichever shape is current. In the MCX shape only this entry's part of the
        /// managed payload is removed, or the whole payload when nothing else is left.
        /// </summary>
        public void Remove() {
            switch (mcxMode) {
                case null:
                    RemoveGeneralPayload();
                    break;
                case not null:
                    RemoveMCXPayload();
                    break;
            }
        }

        // precondition: profile is not null
        private void RemoveGeneralPayload() {
            // Called from Remove and from ApplyMCXModeToProfile, both while the general shape is
            // still in place.
            profile.RemovePayload(Payload);
        }

        /// <summary>
        /// Removes this entry from the MCX tree. If the array holds other items, only this item is
        /// taken out of it. If it is the sole item, removal climbs as far as the tree would
        /// otherwise be left empty: to the mode entry, the domain entry, or the whole managed
        /// payload. A broken chain returns at the first missing link.
        /// </summary>
        private void RemoveMCXPayload() {
            if (MCXPreferenceSettingsKey?.ParentKey is not { Value: Dictionary<string, dynamic?> destinationDictionary } destinationKey) {return;}

            // The timestamp value is cleared before the item is detached, whichever level ends up
            // removed.
            if (destinationDictionary.Get(GlobalConstants.ManagedClientPreferences.MCXDataTimestamp) is PreferenceKey timestampKey) {
                timestampKey.Value = null;
            }

            if(destinationKey.ParentKey is not { Value: BindingList<PreferenceKey> arrayOfAppliedPayloadContent } arrayOfAppliedPayloadContentKey) {return;}

            if (arrayOfAppliedPayloadContent.Count == 1) {
                if (arrayOfAppliedPayloadContentKey.ParentKey is {Value: Dictionary<string, dynamic?> mcxModesDictionary} mcxModesDictionaryKey) {
                    // Stays true only while some other mode of this domain still has content. It
                    // becomes false when this array is the modes dictionary's only entry, or when
                    // any other mode's entry serializes to an empty collection or to something
                    // that is not an ICollection<object?>. Example: forced is this array and
                    // set-once has items, so only the forced entry goes at 676.
                    var wasLastMCXModeLocationAccessibleInCodeOnlyIfNonempty = true;
                    string? arrayOfAppliedPayloadContentKeyName = null;
                    foreach (var (keyName, key) in mcxModesDictionary.CompactMapValues(kvp => kvp.Value as PreferenceKey).Select(kvp => (kvp.Key, kvp.Value))) {
                        if (key == arrayOfAppliedPayloadContentKey) {
                            arrayOfAppliedPayloadContentKeyName = keyName;
                            
                            if (mcxModesDictionary.Count == 1) {
                                wasLastMCXModeLocationAccessibleInCodeOnlyIfNonempty = false;
                            }
                        } else {
                            if (((key.SerializableValues() as ICollection<object?>)?.Count ?? 0) == 0) {
                                wasLastMCXModeLocationAccessibleInCodeOnlyIfNonempty = false;
                            }
                        }
                    }

                    // With no other mode holding content, the whole domain entry under
                    // PayloadContent is removed instead of just this mode. If PayloadContent is
                    // not a dictionary, control falls through to removing only the mode entry.
                    if (!wasLastMCXModeLocationAccessibleInCodeOnlyIfNonempty) {
                        if (mcxModesDictionaryKey.ParentKey is {Value: Dictionary<string, dynamic?> payloadContentDictionary} payloadContentKey) {
                            // If this domain is PayloadContent's only entry, check whether the
                            // payload holds anything besides PayloadContent and common keys.
                            if (payloadContentDictionary.Count == 1) {
                                if (payloadContentDictionary.Keys.FirstOrDefault() is {} soleKeyName) {
                                    if (payloadContentDictionary.Get(soleKeyName) is PreferenceKey soleKeyPreferenceKey
                                        && soleKeyPreferenceKey == mcxModesDictionaryKey)
                                    {

                                        if (payloadContentKey.Payload is {} preferenceKeyPayload)
                                        {
                                            // This is a MCX payload
                                            // In order to remove it, remove the payload;
                                            if (!preferenceKeyPayload.PreferenceKeys.Any(preferenceKey =>
                                                    preferenceKey != payloadContentKey
                                                    && preferenceKey.Prototype.Name is {} preferenceKeyName
                                                    && !GlobalConstants.CommonPayloadKeyNames.AllCases.Contains(preferenceKeyName))
                                                && preferenceKeyPayload.Profile is {} preferenceKeyProfile)
                                            {
                                                // Nothing else of substance remains in the payload,
                                                // so the whole payload leaves its profile.
                                                preferenceKeyProfile.RemovePayload(preferenceKeyPayload);
                                                return;
                                            }

                                            // This is not an MCX payload
                                            // In order to remove it, remove the mcx triplet only
                                            payloadContentKey.Value = null;
                                            return;
                                        }
                                    }
                                }
                            }

                            // Otherwise every PayloadContent entry that refers to this modes
                            // dictionary is removed. The names are collected first, from a ToList
                            // snapshot, so the dictionary is not changed while it is being
                            // enumerated.
                            var payloadContentKeyNamesToRemove = new List<string>();
                            foreach (var (payloadContentEntryName, payloadContentEntryKey) in payloadContentDictionary.CompactMapValues(kvp => kvp.Value as PreferenceKey).Select(kvp => (kvp.Key, kvp.Value)).ToList()) {
                                if (payloadContentEntryKey == mcxModesDictionaryKey) {
                                    payloadContentKeyNamesToRemove.Add(payloadContentEntryName);
                                }
                            }

                            foreach (var payloadContentKeyNameToRemove in payloadContentKeyNamesToRemove) {
                                payloadContentKey.SetDictionaryValueValue(null, payloadContentKeyNameToRemove);
                            }
                            return;
                        }
                    }
                    
                    // If the array was not found among the dictionary's PreferenceKey entries,
                    // there is no name to remove and nothing changes.
                    if (arrayOfAppliedPayloadContentKeyName == null) {return;}
                    mcxModesDictionaryKey.SetDictionaryValueValue(null, arrayOfAppliedPayloadContentKeyName);
                } else {
                    // Without a modes dictionary above the array, the item is taken out of the
                    // list, leaving it empty.
                    if (arrayOfAppliedPayloadContentKey.Value is not BindingList<PreferenceKey> mcxPayloadArray) {return;}
                    mcxPayloadArray.Remove(destinationKey);
                }
            } else {
                arrayOfAppliedPayloadContent.Remove(destinationKey);
            }
        }

        #endregion

        #region Defaults Generation

        /// <summary>
        /// Decodes the UTF-8 JSON bytes into a string and throws UnknownExportError if the decode
        /// yields null.
        /// </summary>
        public string SerializeToJSONString(bool excludeMetaKeys = true) {
            var jsonData = SerializeToJSONData(excludeMetaKeys);
            
            if (Encoding.UTF8.GetString(jsonData) is not {} jsonString) {
                throw new UnknownExportError();
            }

            return jsonString;
        }

        public string SerializeToPlistString(bool excludeMetaKeys = true) {
            var plistData = SerializeToPlistData(excludeMetaKeys);

            if (Encoding.UTF8.GetString(plistData) is not {} plistString) {
                throw new UnknownExportError();
            }

            return plistString;
        }

        /// <summary>
        /// Writes the plist bytes to the local file system path of the URI, replacing any existing
        /// file.
        /// </summary>
        public void SerializeToPlistFile(Uri fileUri, bool excludeMetaKeys = true) {
            var plistData = SerializeToPlistData(excludeMetaKeys);
            System.IO.File.WriteAllBytes(fileUri.LocalPath, plistData);
        }

        public void SerializeToJSONFile(Uri fileUri, bool excludeMetaKeys = true) {
            var jsonData = SerializeToJSONData(excludeMetaKeys);
            System.IO.File.WriteAllBytes(fileUri.LocalPath, jsonData);
        }

        /// <summary>
        /// Always strips meta keys, through the default argument. The domain string and the plist
        /// XML are passed to DefaultsGenerator.Generate, and the resulting script text is written
        /// to the local path.
        /// </summary>
        public void SerializeToScriptFile(Uri fileUri) {
            var plistData = SerializeToPlistData();
            
            if (Encoding.UTF8.GetString(plistData) is not {} plistString) {
                throw new UnknownExportError();
            }

            var scriptString = DefaultsGenerator.Generate(DomainPrototype.DomainString, plistString);

            System.IO.File.WriteAllText(fileUri.LocalPath, scriptString);
        }
        
        /// <summary>
        /// Produces an XML property list by wrapping the prepared dictionary with NSObject.Wrap,
        /// encoded as UTF-8.
        /// </summary>
        internal byte[] SerializeToPlistData(bool excludeMetaKeys = true) {
            var dictionaryForSerialization = PrepareDictionaryForSerialization(excludeMetaKeys);
            var plistString = NSObject.Wrap(dictionaryForSerialization).ToXmlPropertyList();
            return Encoding.UTF8.GetBytes(plistString);
        }
        
        /// <summary>
        /// Values are first converted by JSONCompatibility.MakeCompatible and then pretty-printed,
        /// so the JSON and plist exports start from the same prepared dictionary.
        /// </summary>
        private byte[] SerializeToJSONData(bool excludeMetaKeys = true) {
            var dictionaryForSerialization = PrepareDictionaryForSerialization(excludeMetaKeys);
            var compatibleDictionaryForSerialization = JSONCompatibility.MakeCompatible(dictionaryForSerialization);
            return JSONCompatibility.SerializeToPrettyPrintedData(compatibleDictionaryForSerialization);
        }

        private Dictionary<string, dynamic?> PrepareDictionaryForSerialization(bool excludeMetaKeys = true) {
            // A copy is made so that stripping keys does not alter the dictionary returned by
            // PayloadDictionary.
            var unprocessedDictionaryForSerialization = new Dictionary<string, dynamic?>(PayloadDictionary());

            // Common payload keys are stripped only in the general shape; in the MCX shape the
            // settings dictionary is returned as is.
            if (MCXMode is null) {
                if (excludeMetaKeys) {
                    // Iterates over a snapshot of the key names because entries are removed inside
                    // the loop.
                    foreach (var key in new List<string>(unprocessedDictionaryForSerialization.Keys)) {
                        if (GlobalConstants.CommonPayloadKeyNames.AllCases.Contains(key)) {
                            unprocessedDictionaryForSerialization.Remove(key);
                        }
                    }
                }
            }

            return unprocessedDictionaryForSerialization;
        }

        /// <summary>
        /// Maps each key's prototype name to the key itself. Unnamed keys are skipped, and when two
        /// keys share a name the later one wins.
        /// </summary>
        private static Dictionary<string, dynamic?>
            PreferenceKeyDictionary(List<PreferenceKey> preferenceKeys) {
            var values = new Dictionary<string, dynamic?>();

            foreach (var preferenceKey in preferenceKeys) {
                if (preferenceKey.Prototype.Name is { } key) {
                    values[key] = preferenceKey;
                }
            }

            return values;
        }
        
        // In the case of a general payload, returns the appropriate payload dictionary.
        // In the case of MCX, returns the MCX preference settings dictionary, without the outer layers.
        public Dictionary<string, dynamic?> PayloadDictionary() {
            // An MCX entry whose settings do not serialize to a dictionary, and a general view
            // model without a payload, both fall through to an empty dictionary.
            if (MCXMode.HasValue) {
                if (MCXPreferenceSettingsKey?.SerializableValues() is Dictionary<string, dynamic?> dictionary) {
                    return dictionary;
                }
            } else if (Payload != null) {
                return Payload.PayloadDictionary();
            }

            return new Dictionary<string, dynamic?>();
        }
        
        #endregion

        /// <summary>
        /// Thrown by the string and script serializers when the UTF-8 decode of the serialized
        /// bytes yields no string.
        /// </summary>
        public class UnknownExportError : Exception {}
        public enum Error {
            NoError = 0,
            UnknownExport = 1
        }
    }
}
