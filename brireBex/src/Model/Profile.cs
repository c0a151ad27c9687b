/*
 * Builds and edits a configuration profile made of one root payload from the general configuration
 * domain plus an ordered list of configuration payloads. A profile is created either blank, seeded
 * from application settings, or by parsing profile bytes as a property list, falling back to a CMS
 * envelope whose signed content is parsed instead. Imported dictionaries or plist files are merged
 * through the work-record AddPayload, which resolves a payload type, then rejects or replaces
 * payloads that clash on unique domain, identifier or UUID. A single change handler is installed
 * on all preference keys and payloads by SetUpPreferenceKeyPropertyChangedEventHandling. Add,
 * replace and remove calls raise it with the ConfigurationPayloads name. Serialize first resets
 * duplicate UUIDs and identifiers in place, then writes an XML property list and signs it when a
 * signing identity is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using brireBex;
using brireBex.Extensions;
using brireBex.Helpers;
using brireBex.Prototype;
using brireBex.Properties;

namespace brireBex.Model {
    /// <summary>
    /// Instances come only from the static NewProfile factories because the constructor is private,
    /// so every profile gets a DomainManager and a RootPayload before use unless a factory returns
    /// null.
    /// </summary>
    public class Profile : INotifyPropertyChanged {
        // We have to Hold NORSANEXProfileProperties for now due to them containing the HostedPFMUpdates flag which would otherwise get discarded, thus forcing an unwanted update of domain prototypes.
        public Dictionary<String, object> NORSANEXProfileProperties {
            get;
            private set;
        }
        /// <summary>
        /// Stays false unless the parsed properties dictionary holds an IsNewProfile entry that is
        /// a Boolean true.
        /// </summary>
        public bool IsNewCydaTraLibraryProfile;

        /// <summary>
        /// Holds one handler, replaced rather than combined on each setup call; while it is null,
        /// add, replace and remove skip both the notification and the subscription of new keys.
        /// </summary>
        private PropertyChangedEventHandler ChangeEventHandlerForPayloads;

        /// <summary>
        /// Set during parsing when a PayloadContent entry is not a dictionary or lacks a non-empty
        /// string PayloadType. Such entries are dropped instead of loaded.
        /// </summary>
        public bool MalformedPayloadContentRemoved {
            get;
            private set;
        }

        /// <summary>
        /// Reported through the out parameter of NewProfile(byte[], out) to tell apart the reasons
        /// byte data could not become a profile.
        /// </summary>
        public enum ErrorCodes {
            NoError = 0,
            ProfileFailedLoadingUnknown = 1,
            ProfileParsingFailedNoPayloadType = 2,
            ProfileParsingFailedEmptyPayloadType = 3,
            ProfileParsingFailedUnsupportedPayloadType = 4,
            ProfileParsingFailedProfileServicePayload = 5,
            ProfileParsingFailedEnrollmentServicePayload = 6,
            ProfilePayloadAddingFailedPayloadWithSameIdentifiersExists = 7,
            ProfilePayloadAddingFailedUniqueDomainAlreadyConfigured = 8,
            ProfilePayloadAddingUnknown = 9,
        }

        /// <summary>
        /// Reported by the work-record AddPayload. The same-named adding failures carry different
        /// numbers here (6 and 7) than in ErrorCodes (7 and 8), so the two enums cannot be cast
        /// into each other.
        /// </summary>
        public enum PlistImportErrors {
            NoError = 0,
            ErrorUnknown = 1,
            ParsingFailed = 2,
            NoUsablePayloadType = 3,
            NoUsablePayloadTypeAndTooManyContenders = 4,
            CannotImportProfileIntoProfile = 5,
            ProfilePayloadAddingFailedPayloadWithSameIdentifiersExists = 6,
            ProfilePayloadAddingFailedUniqueDomainAlreadyConfigured = 7,
        }

        /// <summary>
        /// Supplies the domain prototypes that payload types are matched against. Parsed profiles
        /// get the bundled manager when HostedPFMUpdates is false, and the default manager
        /// otherwise.
        /// </summary>
        public PFMDomainManager DomainManager {
            get;
            private set;
        }

        private SigningIdentityDescriptor signingIdentityDescriptor;
        public SigningIdentityDescriptor SigningIdentityDescriptor {
            get => signingIdentityDescriptor;
            // The setter raises the payload change handler and PropertyChanged on every
            // assignment, even when the value is unchanged.
            set {
                signingIdentityDescriptor = value;
                ChangeEventHandlerForPayloads?.Invoke(this, new PropertyChangedEventArgs(nameof(SigningIdentityDescriptor)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SigningIdentityDescriptor)));
            }
        }

        /// <summary>
        /// Holds the top-level profile keys. The PayloadContent array is kept out of it and lives
        /// in ConfigurationPayloads instead.
        /// </summary>
        public Payload RootPayload {
            get;
            private set;
        }

        /// <summary>
        /// List order is the order written to PayloadContent by Serialize. ReplacePayload keeps a
        /// payload's position.
        /// </summary>
        public ObservableCollection<Payload> ConfigurationPayloads { 
            get; 
            private set;
        } = new ObservableCollection<Payload>();

        /// <summary>
        /// Keyed by ".PayloadOrganization" and ".ConsentText"; each entry is the preference key
        /// object whose value was filled from settings. Only the parameterless NewProfile fills it.
        /// </summary>
        public Dictionary<String, PreferenceKey> PreferencesDefaults {
            get;
            private set;
        } = new Dictionary<string, PreferenceKey>();

        private Profile() {}

        /// <summary>
        /// GetNewPayloadUUID runs before RootPayload is set and while ConfigurationPayloads is
        /// empty, so any freshly generated GUID is accepted for the root.
        /// </summary>
        public static Profile NewProfile() {
            Profile profile = new Profile();

            profile.DomainManager = PFMDomainManager.GetDefaultDomainManager();

            PFMDomain generalConfigurationDomain = profile.DomainManager.GeneralConfigurationDomain();
            // Returning null here means callers of the parameterless factory must check for a
            // missing profile.
            if(generalConfigurationDomain == null) { return null; } // This could happen if the prototype files inside the application bundle are corrupted

            string rootPayloadUUID = profile.GetNewPayloadUUID();
            profile.RootPayload = new Payload(generalConfigurationDomain, profile, rootPayloadUUID);

            string organizationDefault = Settings.Default.preferencesDefaultsOrganizationName;
            // A null or empty organization setting leaves the root key at whatever value the
            // Payload constructor gave it.
            if(organizationDefault != null && organizationDefault != "") {
                PreferenceKey organizationKey = profile.RootPayload.GetPreferenceKey(GlobalConstants.CommonPayloadKeyNames.PayloadOrganization);
                // When the root domain has no PayloadOrganization key, the setting is ignored and
                // nothing is stored in PreferencesDefaults.
                if(organizationKey != null) {
                    organizationKey.Value = organizationDefault;
                    profile.PreferencesDefaults[".PayloadOrganization"] = organizationKey;
                }
            }

            string consentTextDefault = Settings.Default.preferencesDefaultsConsentText;
            if(consentTextDefault != null && consentTextDefault != "") {
                // ConsentText is found by prototype name. Its value is a dictionary whose
                // "default" entry is itself a PreferenceKey, and only that nested key receives the
                // setting.
                PreferenceKey consentTextKey = profile.RootPayload.PreferenceKeys.FirstOrDefault<PreferenceKey>(delegate (PreferenceKey key) {
                    return (key.Prototype.Name == "ConsentText");
                });
                if(consentTextKey != null) {

                    var consentTextContainerDict = consentTextKey.Value as Dictionary<string, object>;
                    if(consentTextContainerDict != null && consentTextContainerDict.TryGetValue("default", out object consentTextObject)) {
                        // If the "default" entry is anything other than a PreferenceKey, the
                        // consent setting is silently skipped.
                        if(consentTextObject is PreferenceKey consentTextDefaultKey) {
                            consentTextDefaultKey.Value = consentTextDefault;
                            profile.PreferencesDefaults[".ConsentText"] = consentTextDefaultKey;
                        }
                    }
                }
            }

            SigningIdentityDescriptor preferencesForSigningCertificate = App.GetSigningIdentityFromSettings();
            // A stored identity is applied only when it reports IsInstalled. The handler is still
            // null at this point, so only PropertyChanged is raised.
            if(preferencesForSigningCertificate is not null && preferencesForSigningCertificate.IsInstalled) {
                profile.SigningIdentityDescriptor = preferencesForSigningCertificate;
            }
            
            return profile;
        }

#region Code to Convert Plist byte data to Profile objects

        // Overload of NewProfile in case the caller doesn't want or need to handle the detailed error codes
        public static Profile NewProfile(byte[] profileFileData) {
            // Discarding the code means a null result carries no reason for the failure.
            return NewProfile(profileFileData, out _);
        }

        /// <summary>
        /// Parses in stages: plist or signed envelope, root dictionary, top-level PayloadType,
        /// domain manager choice, root payload, PayloadContent entries, signing identity, optional
        /// starter payload. The first failing stage sets its code and returns null.
        /// </summary>
        public static Profile NewProfile(byte[] profileFileData, out ErrorCodes errorCode) {
            object plist = null;

            List<SigningIdentityDescriptor> detectedDescriptors = null;

            try {
                // Any parse exception here is not an error yet; it only triggers the envelope
                // attempt below.
                plist = Claunia.PropertyList.PropertyListParser.Parse(profileFileData);
            } catch {

                // Try to interpret profile data as a clearsigned CMS envelope and give apply plist interpretation to the signed data if that envelope is detected

                try {
                    // Item1 is the signed content, which is parsed as the plist, and Item2 is the
                    // list of signer descriptors. Any exception in this fallback is swallowed,
                    // which leaves plist null and leads to ProfileFailedLoadingUnknown.
                    var result = brireBex.SigningAndEncryption.SigningServices.ExtractDataAndSigningIdentityDescriptor(profileFileData);
                    
                    if (result != null) {
                        plist = Claunia.PropertyList.PropertyListParser.Parse(result.Item1);
                        detectedDescriptors = result.Item2;
                    }
                } catch { }
            }
            
            // The root must be a property-list dictionary whose converted form is a string-keyed
            // dictionary. A plist whose root is an array fails here.
            if (!(plist is Claunia.PropertyList.NSDictionary plistRootDictionary && NORSANEX.Manifests.Serialization.PFMSerialization.FrameworkObject(plistRootDictionary, narrowIntegers: true) is Dictionary<String, object> profileDictionary)) {
                errorCode = ErrorCodes.ProfileFailedLoadingUnknown;
                return null;
            }

            // A PayloadType that is present but not a string, such as a number, is reported as
            // missing rather than unsupported.
            if (!profileDictionary.TryGetValue("PayloadType", out object profilePayloadType) || !(profilePayloadType is String payloadType)) {
                errorCode = ErrorCodes.ProfileParsingFailedNoPayloadType;
                return null;
            }

            // Only "Configuration" continues. For example, "Profile Service" yields code 5, ""
            // yields code 3, and "Foo" yields code 4.
            switch(payloadType) {
                case "Configuration":
                    break;
                case "Profile Service":
                    errorCode = ErrorCodes.ProfileParsingFailedProfileServicePayload;
                    return null;
                case "Enrollment Service":
                    errorCode = ErrorCodes.ProfileParsingFailedEnrollmentServicePayload;
                    return null;
                case "":
                    errorCode = ErrorCodes.ProfileParsingFailedEmptyPayloadType;
                    return null;
                default:
                    errorCode = ErrorCodes.ProfileParsingFailedUnsupportedPayloadType;
                    return null;
            }

            /* Valid profiles store their payloads inside an array with the preference key PayloadContent.
             * Those payloads correspond to different PFM prototype domains and are organized similar to prefers but different values can exist for the same PreferenceKey 
             */

            Profile profile = new Profile();

            // The entry is read and then removed from the converted dictionary, so it never
            // becomes a root payload key. Removing a missing key does nothing.
            profileDictionary.TryGetValue(GlobalConstants.NORSANEXProfilePropertiesKeyName, out object norsanexProfileProperties);
            profileDictionary.Remove(GlobalConstants.NORSANEXProfilePropertiesKeyName);

            if (norsanexProfileProperties is Dictionary<String, object> norsanexProfilePropertiesDictionary) {
                // We have to Hold NORSANEXProfileProperties for now due to them containing the HostedPFMUpdates flag which would otherwise get discarded, thus forcing an unwanted update of domain prototypes.
                profile.NORSANEXProfileProperties = norsanexProfilePropertiesDictionary;

                // Only a real Boolean false selects the bundled manager. True, a missing flag or a
                // non-Boolean value falls through to the default manager below.
                if(norsanexProfilePropertiesDictionary.TryGetValue("HostedPFMUpdates", out object hostedPFMUpdatesObject) && hostedPFMUpdatesObject is Boolean) {
                    bool hostedPFMUpdates = (Boolean) hostedPFMUpdatesObject;
                    if(hostedPFMUpdates == false) {
                        profile.DomainManager = PFMDomainManager.GetBundledDomainManager();
                    }
                }
            }

            if(profile.DomainManager == null) {
                profile.DomainManager = PFMDomainManager.GetDefaultDomainManager();
            }

            // A copy is taken so that removing PayloadContent for the root payload leaves
            // profileDictionary intact, because PayloadContent is still read from it below.
            var rootPayloadDictionary = new Dictionary<string, object>(profileDictionary);
            if(rootPayloadDictionary.ContainsKey("PayloadContent")) {
                rootPayloadDictionary.Remove("PayloadContent");
            }

            // Without a general configuration domain the root payload cannot be built, so the load
            // fails with the generic code.
            PFMDomain rootPayloadDomain = profile.DomainManager.GeneralConfigurationDomain();
            if(rootPayloadDomain == null) {
                errorCode = ErrorCodes.ProfileFailedLoadingUnknown;
                return null;
            }

            profile.RootPayload = new Payload(rootPayloadDomain, profile, rootPayloadDictionary);
            // A missing PayloadContent fails the whole load, so a profile with no payloads still
            // has to carry an empty array.
            if(!profileDictionary.TryGetValue("PayloadContent", out object payloadContentObject)) {
                errorCode = ErrorCodes.ProfileFailedLoadingUnknown;
                return null;
            }

            // PayloadContent must convert to a list. A dictionary or a string in that place fails
            // the load.
            if(!(payloadContentObject is List<Object> payloadsArray)) {
                errorCode = ErrorCodes.ProfileFailedLoadingUnknown;
                return null;
            }

            foreach(Object payloadObject in payloadsArray) {
                if(!(payloadObject is Dictionary<string, object> subPayload)) {
                    profile.MalformedPayloadContentRemoved = true;
                    continue;
                }

                if(!subPayload.TryGetValue("PayloadType", out object subPayloadType) || !(subPayloadType is String subPayloadTypeString) || String.IsNullOrEmpty(subPayloadTypeString)) {
                    profile.MalformedPayloadContentRemoved = true;
                    continue;
                }

                // The first domain whose DomainString equals the payload type is used. Otherwise
                // an ad hoc domain is built from the payload itself. If that also yields null, the
                // entry is dropped without setting MalformedPayloadContentRemoved.
                PFMDomain subPayloadDomain = (profile.DomainManager.DomainsArray().Where(possibleDomain => possibleDomain.DomainString == subPayloadTypeString).FirstOrDefault()) ?? PFMDomain.NewAdHocFromPayload(subPayload);
                if(subPayloadDomain != null) {
                    Payload payload = new Payload(subPayloadDomain, profile, subPayload);
                    profile.ConfigurationPayloads.Add(payload);
                }
            }

            if(detectedDescriptors != null) {
                // Only the first signer found in the envelope becomes the profile's signing
                // identity.
                SigningIdentityDescriptor descriptor = detectedDescriptors.FirstOrDefault();
                if(descriptor is not null) {
                    profile.SigningIdentityDescriptor = descriptor;
                }
            }

            if(profile.NORSANEXProfileProperties != null) {
                // When IsNewProfile is true, a starter payload is added for the domain named by
                // the properties' own PayloadType. This is skipped for unknown domains and the
                // general configuration domain.
                if(profile.NORSANEXProfileProperties.TryGetValue("IsNewProfile", out object isNewValue) && isNewValue is Boolean isNewBoolean && isNewBoolean == true) {

                    profile.IsNewCydaTraLibraryProfile = true;

                    if(profile.NORSANEXProfileProperties.TryGetValue("PayloadType", out object norsanexPayloadType) && norsanexPayloadType is string norsanexPayloadTypeString) {
                        var domain = profile.DomainManager.DomainsArray().Where(possibleDomain => possibleDomain.DomainString == norsanexPayloadTypeString).FirstOrDefault();
                        if(domain != null && domain.DomainString != NORSANEX.Manifests.GlobalConstants.GeneralConfigurationDomainString) {

                            // A single-payload domain already present in PayloadContent blocks the
                            // addition. A multi-payload domain always gets one more payload.
                            if(!domain.SinglePayload || !profile.ConfigurationPayloads.Any(payload => payload.DomainPrototype.DomainString == domain.DomainString)) {
                                // The handler is still null during parsing, so this addition
                                // raises no notification and subscribes nothing.
                                profile.AddNewPayload(domain);
                            }
                        }
                    }
                }
            }

            errorCode = ErrorCodes.NoError;
            return profile;
        }

        /// <summary>
        /// Subscribes the handler to the root payload and every current configuration payload and
        /// their keys. Payloads added later are subscribed by AddPayload and ReplacePayload.
        /// </summary>
        public void SetUpPreferenceKeyPropertyChangedEventHandling(PropertyChangedEventHandler eventHandler) {
            ChangeEventHandlerForPayloads = eventHandler;
            SetUpPreferenceKeyPropertyChangedEventHandlingOnPayload(RootPayload);

            foreach(Payload payload in ConfigurationPayloads) {
                SetUpPreferenceKeyPropertyChangedEventHandlingOnPayload(payload);
            }
        }

#endregion        

        #region Code for Adding and Modifying Payloads

        /// <summary>
        /// Reads the stored handler and does nothing when none is set. It covers the keys in
        /// PreferenceKeys at the time of the call plus the payload object itself.
        /// </summary>
        private void SetUpPreferenceKeyPropertyChangedEventHandlingOnPayload(Payload payload) {
            var handler = ChangeEventHandlerForPayloads;
            if(handler == null) {
                return;
            }

            foreach(PreferenceKey preferenceKey in payload.PreferenceKeys) {
                preferenceKey.PropertyChanged += handler;
            }

            payload.PropertyChanged += handler;
        }

        /// <summary>
        /// The payload is reassigned to this profile before the UUID check. ResetUUID is called
        /// when the UUID key is missing or its value is null. The payload is appended, the list
        /// change is announced, and only then is the payload subscribed.
        /// </summary>
        public void AddPayload(Payload payload) {

            payload.Profile = this;

            if(payload.GetUUIDKey()?.Value == null) {
                payload.ResetUUID();
            }

            ConfigurationPayloads.Add(payload);
            ChangeEventHandlerForPayloads?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfigurationPayloads)));
            SetUpPreferenceKeyPropertyChangedEventHandlingOnPayload(payload);
        }

        /// <summary>
        /// The UUID passed in comes from GetNewPayloadUUID, so it is non-null and AddPayload will
        /// not reset it.
        /// </summary>
        public Payload AddNewPayload(PFMDomain domainPrototype) {
            Payload payload = new Payload(domainPrototype, profile: this, GetNewPayloadUUID());
            AddPayload(payload);
            return payload;
        }

        public Payload AddNewPayload(PFMDomain domainPrototype, Uri uri) {

            // A null result from PayloadWithFileUri adds nothing, raises no notification, and
            // returns null.
            Payload payload = Payload.PayloadWithFileUri(domainPrototype, profile: this, GetNewPayloadUUID(), uri);
            if(payload != null) {
                AddPayload(payload);
                return payload;
            }

            return null;
        }

        /// <summary>
        /// Returns the added payload together with the UUID that was dropped because of a clash
        /// (null when none was dropped). On failure it returns null with the reason in error. It
        /// also fills DomainString, Dictionary and display names in the work record as side
        /// effects.
        /// </summary>
        public (Payload, String)? AddPayload(AddPayloadWorkRecord workRecord, out PlistImportErrors error)  {

            // Make sure we have a dictionary to work with

            Dictionary<String, object> resolvedDictionary;
            // A dictionary already in the work record is used as is. Otherwise the file at
            // PlistPath is read, and a read failure is reported as ParsingFailed.
            if(workRecord.Dictionary is Dictionary<String, object> providedDictionary) {
                resolvedDictionary = providedDictionary;
            } else {
                if(workRecord.PlistPath is not String workRecordPlistString) {
                    error = PlistImportErrors.ErrorUnknown;
                    return null;
                }

                byte[] payloadFileData;

                try {
                    payloadFileData = File.ReadAllBytes(workRecordPlistString);
                } catch (Exception) {
                    error = PlistImportErrors.ParsingFailed;
                    return null;
                }
                
                Dictionary<String, object> parsedDictionary = null;

                try {
                    // Plist parse exceptions are swallowed so that the JSON reader below gets a
                    // chance at the same bytes.
                    if(Claunia.PropertyList.PropertyListParser.Parse(payloadFileData) is Claunia.PropertyList.NSDictionary parsedPlist) {
                        parsedDictionary = NORSANEX.Manifests.Serialization.PFMSerialization.FrameworkObject(parsedPlist, narrowIntegers: true) as Dictionary<String, object>;
                    }
                } catch (Exception) {}

                /* Try to parse dictionary from JSON instead since this method was used instead of Claunia's plist libs in previous architecture versions
                 * Not required for new versions of cydaTra Configurator or the cydaTra Profile Editor but needed to convert predecessior's plist files into new-generation manifests or to import them into new generation manifests as domains and payloads
                 */

                if(parsedDictionary == null) {
                    parsedDictionary = JSONToFrameworkHelper.DictionaryFromJSONData(payloadFileData); 
                }

                if(parsedDictionary == null) {
                    error = PlistImportErrors.ParsingFailed;
                    return null;
                }

                // The parsed dictionary is stored back in the work record, so a later call with
                // the same record skips reading the file.
                workRecord.Dictionary = parsedDictionary;
                resolvedDictionary = parsedDictionary;
            }

            // Make sure we have a PayloadType

            string resolvedPayloadType;

            // The payload type is chosen in this order: the work record's DomainString, then the
            // dictionary's PayloadType, then the plist file name, and last a structural match
            // against all domains.
            if(workRecord.DomainString is String availableUnresolvedPayloadType) {
                resolvedPayloadType = availableUnresolvedPayloadType;
            } else {

                if(resolvedDictionary.TryGetValue(GlobalConstants.CommonPayloadKeyNames.PayloadType, out object dictionaryProvidedPayloadTypeObject) && dictionaryProvidedPayloadTypeObject is String dictionaryProvidedPayloadType) {
                    workRecord.DomainString = dictionaryProvidedPayloadType;
                    resolvedPayloadType = dictionaryProvidedPayloadType;
                } else if(workRecord.PlistPath is String plistFilePath && Path.GetFileNameWithoutExtension(plistFilePath) is String plistFileName && plistFileName != "." + GlobalConstants.PlistFileExtension) {
                    workRecord.DomainString = plistFileName;
                    resolvedPayloadType = plistFileName;
                } else {

                    // Time to try to match candidates from our prototypes with the structure of the imported data

                    var candidates = DomainManager.DomainsArray().Where(delegate(PFMDomain domain) {

                        if (domain.KeyPrototypes == null) {
                            return false;
                        }

                        foreach (KeyValuePair<String, object> subValuePair in resolvedDictionary) {

                            // Check if candidate has a prototype for this key

                            PFMKeyPrototype subValueKeyPrototype = domain.KeyPrototypes.FirstOrDefault(delegate (PFMKeyPrototype prototype) {
                                return (prototype.Name == subValuePair.Key);
                            });

                            if (subValueKeyPrototype == null) {
                                return false;
                            }

                            // Check if candidate's prototype for this key is compatible with the actual value supplied for this key

                            if (!PFMKeyPrototype.ValueMatchesPrototype(subValuePair.Value, subValueKeyPrototype)) {
                                return false;
                            }
                        }

                        return true;

                    }).ToList();

                    // Exactly one candidate is required. Two or more give
                    // NoUsablePayloadTypeAndTooManyContenders, and none gives NoUsablePayloadType.
                    if(candidates.Count > 0) {

                        PFMDomain resolvedCandidate = candidates.FirstOrDefault();
                        if (resolvedCandidate != null) {
                            if(candidates.Count != 1) {
                                error = PlistImportErrors.NoUsablePayloadTypeAndTooManyContenders;
                                return null;
                            }

                            workRecord.DomainString = resolvedCandidate.DomainString;
                            resolvedPayloadType = resolvedCandidate.DomainString;
                        } else {
                            error = PlistImportErrors.NoUsablePayloadType;
                            return null;
                        }

                    } else {
                        error = PlistImportErrors.NoUsablePayloadType;    
                        return null;
                    }
                }
            }
  
            // Sanity and Catch those who don't know what they do check

            if(resolvedPayloadType == GlobalConstants.GeneralConfigurationThirdPartyDomainString /* cydaTra Library Profile domain, only meant for importing predecessor versions of profile payload plists into cydaTra Library profiles and not meant for editing with the cydaTra Profile Editor! */ || resolvedPayloadType == GlobalConstants.GeneralConfigurationDomainString) {
                // Root-level types are refused, because importing them would nest a whole profile
                // inside a payload.
                error = PlistImportErrors.CannotImportProfileIntoProfile;
                return null;
            }

            // When the dictionary's PayloadType is missing or differs from the resolved type, a
            // copy is corrected instead. This leaves the dictionary held in the work record,
            // possibly the caller's own, unchanged.
            if(!resolvedDictionary.TryGetValue(GlobalConstants.CommonPayloadKeyNames.PayloadType, out object existingPayloadType) || !(existingPayloadType is String existingPayloadTypeString) || !(existingPayloadTypeString == resolvedPayloadType)) {
                var resolvedDictionaryCopy = new Dictionary<string, object>(resolvedDictionary); 
                resolvedDictionaryCopy[GlobalConstants.CommonPayloadKeyNames.PayloadType] = resolvedPayloadType;
                resolvedDictionary = resolvedDictionaryCopy;
            }

            // Check for ostensibly unique payloads that already exist

            List<Payload> finalCandidatesForReplacement = new List<Payload>();

            // The domain is looked up the same way as in parsing, with an ad hoc domain as
            // fallback. A null result ends the import with ErrorUnknown.
            PFMDomain newPayloadDomain = DomainManager.DomainsArray().Where(domain => domain.DomainString == resolvedPayloadType).FirstOrDefault() ?? PFMDomain.NewAdHocFromPayload(resolvedDictionary);
            if(newPayloadDomain == null) {
                error = PlistImportErrors.ErrorUnknown;
                return null;
            }
        
            if(workRecord.DomainDisplayName == null) {
                workRecord.DomainDisplayName = newPayloadDomain.Title;
            }

            object displayNameValue = null;
            // The display name is read from the work record's dictionary, which is the version
            // before any copy made above.
            if(workRecord.PayloadDisplayName == null && workRecord.Dictionary?.TryGetValue("PayloadDisplayName", out displayNameValue) == true && displayNameValue is String displayName) {
                workRecord.PayloadDisplayName = displayName;
            }

            // workRecord.DomainString equals resolvedPayloadType on every path that reaches here.
            // An existing payload of a single-payload domain is either queued for replacement or
            // causes the import to fail.
            if(newPayloadDomain.SinglePayload) {
                Payload existingPayload = ConfigurationPayloads.FirstOrDefault(payload => payload.DomainPrototype.DomainString == workRecord.DomainString);
                if(existingPayload != null) {
                    if(workRecord.ReplaceUniqueDomain) {
                        finalCandidatesForReplacement.Add(existingPayload);
                    } else {
                        error = PlistImportErrors.ProfilePayloadAddingFailedUniqueDomainAlreadyConfigured;
                        return null;
                    }
                }
            }   


            // Payload Identifier

            if(resolvedDictionary.TryGetValue(GlobalConstants.CommonPayloadKeyNames.PayloadIdentifier, out object addedIdentifierObject) && addedIdentifierObject is String addedIdentifier) {
                // Existing payloads are matched by an identical identifier string. A payload
                // already queued because of its unique domain is not counted again.
                Payload existingPayload = ConfigurationPayloads.FirstOrDefault(payload => (payload.GetIdentifierKey()?.Value as String) == addedIdentifier); 

                if(existingPayload != null && !finalCandidatesForReplacement.Contains(existingPayload)) { // If an existing payload already was matched for replacement due to the unique property, that has priority over matching generic identifers

                    // With ReplaceSameIdentifier the clashing payload is queued. With
                    // GenerateSameIdentifier the identifier is dropped from a copy of the
                    // dictionary instead. Otherwise the import fails.
                    if(workRecord.ReplaceSameIdentifier) {
                        finalCandidatesForReplacement.Add(existingPayload);
                    } else if (workRecord.GenerateSameIdentifier) {
                        var resolvedDictionaryCopy = new Dictionary<string, object>(resolvedDictionary); 
                        resolvedDictionaryCopy.Remove(GlobalConstants.CommonPayloadKeyNames.PayloadIdentifier); 
                        resolvedDictionary = resolvedDictionaryCopy;
                    } else {
                        error = PlistImportErrors.ProfilePayloadAddingFailedPayloadWithSameIdentifiersExists;
                        return null;
                    }
                }
            } 

            // Payload UUID

            string resetUUID = null;

            if(resolvedDictionary.TryGetValue(GlobalConstants.CommonPayloadKeyNames.PayloadUUID, out object addedUUIDObject) && addedUUIDObject is String addedUUID) {
                // Only existing payloads with a non-null string UUID can match, so payloads
                // without a UUID never clash.
                Payload existingPayload = ConfigurationPayloads.FirstOrDefault(payload => {
                    var payloadValueIgnoringNull = payload.GetUUIDKey()?.Value as string;
                    return payloadValueIgnoringNull != null && payloadValueIgnoringNull == addedUUID; 
                }); 

                if(existingPayload != null && !finalCandidatesForReplacement.Contains(existingPayload)) { // If an existing payload already was matched for replacement due to the unique property, that has priority over matching generic identifers

                    if(workRecord.ReplaceSameIdentifier) {
                        finalCandidatesForReplacement.Add(existingPayload);
                    } else if (workRecord.GenerateSameIdentifier) {
                        // The dropped UUID is kept and returned as the second tuple element.
                        resetUUID = addedUUID;
                        var resolvedDictionaryCopy = new Dictionary<string, object>(resolvedDictionary); 
                        resolvedDictionaryCopy.Remove(GlobalConstants.CommonPayloadKeyNames.PayloadUUID); 
                        resolvedDictionary = resolvedDictionaryCopy;
                    } else {
                        error = PlistImportErrors.ProfilePayloadAddingFailedPayloadWithSameIdentifiersExists;
                        return null;
                    }
                }
            } 

            // Add the payload and remove existing duplicates

            Payload payloadToBeReplaced = finalCandidatesForReplacement.FirstOrDefault();
            // The first queued payload is replaced in place and any others are removed. For
            // example, a unique-domain match A and an identifier match B result in B being removed
            // and A's slot holding the new payload.
            if(payloadToBeReplaced != null) {
                foreach(Payload payload in finalCandidatesForReplacement.Skip(1)) {
                    RemovePayload(payload);
                }

                Payload newPayload = new Payload(newPayloadDomain, this, resolvedDictionary, addMissingCommonKeys: true);
                // ReplacePayload looks up the old payload's index itself, so the earlier removals
                // shifting positions does not matter.
                ReplacePayload(payloadToBeReplaced, newPayload);
                error = PlistImportErrors.NoError;
                return (newPayload, resetUUID);

            } else {

                // With nothing to replace, the new payload is appended through AddPayload, which
                // also notifies and subscribes it.
                var newPayload = new Payload(newPayloadDomain, this, resolvedDictionary, addMissingCommonKeys: true);
                AddPayload(newPayload);

                error = PlistImportErrors.NoError;
                return (newPayload, resetUUID);
            }
        }

        /// <summary>
        /// Does nothing, and raises nothing, when oldPayload is not in the list. Otherwise it
        /// mirrors AddPayload but writes into the old payload's index, so the list keeps its order.
        /// </summary>
        public void ReplacePayload(Payload oldPayload, Payload newPayload) {
            int oldPayloadIndex = ConfigurationPayloads.IndexOf(oldPayload);
            if(oldPayloadIndex < 0) {
                return;
            }

            newPayload.Profile = this;

            if(newPayload.GetUUIDKey()?.Value == null) {
                newPayload.ResetUUID();
            }

            ConfigurationPayloads[oldPayloadIndex] = newPayload;
            ChangeEventHandlerForPayloads?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfigurationPayloads)));
            SetUpPreferenceKeyPropertyChangedEventHandlingOnPayload(newPayload);
        }

        /// <summary>
        /// The change notification is raised whether or not the payload was found.
        /// </summary>
        public void RemovePayload(Payload payload) {
            int payloadIndex = ConfigurationPayloads.IndexOf(payload);
            if(payloadIndex >= 0) {
                ConfigurationPayloads.RemoveAt(payloadIndex);
            }

            ChangeEventHandlerForPayloads?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfigurationPayloads)));
        }
        #endregion Code for Adding and Modifying Payloads

        #region Computed Properties

        /// <summary>
        /// Profile-level display name, UUID and identifier all live on the root payload, so these
        /// methods delegate to it.
        /// </summary>
        public PreferenceKey GetDisplayNameKey() {
            return this.RootPayload.GetDisplayNameKey();
        }

        public void ResetUUID() {
            this.RootPayload.ResetUUID();
        }

        public void ResetIdentifier() {
            this.RootPayload.ResetIdentifier();
        }

        /// <summary>
        /// Resets the root UUID and identifier first, then each payload's UUID and identifier while
        /// recording an old-to-new UUID map. A second pass then rewrites references in every
        /// payload using the complete map.
        /// </summary>
        public void ResetAllIdentifiers() {
            
            this.RootPayload.ResetUUID();
            this.RootPayload.ResetIdentifier();

            var mapping = new Dictionary<String, String>();

            // The second pass is needed because a payload may refer to one later in the list. For
            // example, if payload 1 references payload 2's old UUID "A" and payload 2 only becomes
            // "B" after payload 1 was visited, the second pass turns "A" into "B".
            foreach(Payload payload in ConfigurationPayloads) {
                String oldUUID = payload.GetUUIDKey()?.Value as string;
                String newUUID = payload.ResetUUID();
                // A payload without an old UUID, or whose reset returns null, adds no entry, so
                // references to it are left as they are.
                if(oldUUID != null && newUUID != null) {
                    mapping[oldUUID] = newUUID;
                }

                payload.ResetIdentifier();
            }

            foreach(Payload payload in ConfigurationPayloads) {
                payload.ReplaceIdentifierReferences(mapping, null);
            }
        }

        public string GetIdentifier() {
            return RootPayload.GetIdentifierKey()?.Value as string;
        }

        /// <summary>
        /// Collects the string UUIDs of the root payload, when it exists, and of all configuration
        /// payloads. It then draws new GUIDs in the default hyphenated format until one is not in
        /// that set.
        /// </summary>
        public String GetNewPayloadUUID() {
            var takenUUIDs = new HashSet<string>();

            if(RootPayload?.GetUUIDKey()?.Value is string rootPayloadTakenUUID) {
                takenUUIDs.Add(rootPayloadTakenUUID);
            }

            foreach(Payload payload in ConfigurationPayloads) {
                if(payload.GetUUIDKey()?.Value is string takenUUID) { 
                    takenUUIDs.Add(takenUUID);
                }
            }

            string possibleGUID;

            do {
                possibleGUID = System.Guid.NewGuid().ToString();
            } while(takenUUIDs.Contains(possibleGUID));

            return possibleGUID;
        }
        #endregion

        #region Validation Code

        /// <summary>
        /// Names the same five conditions that ValidateReturningErrors reports as exception
        /// objects.
        /// </summary>
        public enum ValidationErrors {
            nonUniquePayloadUUIDFound,
            nonUniquePayloadIdentifierFound,
            noRequiredPayloadUUIDKeyFound,
            noRequiredPayloadIdentifierFound,
            identifierValueEqualsItsDefault,
        }

        /// <summary>
        /// The root's UUID and identifier are seeded first, so a payload reusing either is flagged.
        /// Among payloads, the first holder of a value is kept and each later one is flagged. For
        /// example, P1 and P2 both using "X" flag only P2.
        /// </summary>
        public List<PayloadBasedProfileValidationException> ValidateReturningErrors() {

            List<PayloadBasedProfileValidationException> errors = new List<PayloadBasedProfileValidationException>();

            HashSet<String> foundUUIDs = new HashSet<String>();

            HashSet<String> foundIdentifiers = new HashSet<String>();

            if(RootPayload?.GetUUIDKey()?.Value is String rootPayloadUUID) {
                foundUUIDs.Add(rootPayloadUUID);
            }

            if(RootPayload?.GetIdentifierKey()?.Value is String rootPayloadIdentifier) {
                foundIdentifiers.Add(rootPayloadIdentifier);
            }

            foreach(Payload payload in ConfigurationPayloads) {

                // Payloads without a UUID key are skipped. A key with no string value is reported
                // only when the key is Required.
                if(payload.GetUUIDKey() is PreferenceKey UUIDKey) {
                    if(UUIDKey.Value is String UUIDValue) {
                        if(foundUUIDs.Contains(UUIDValue)) {
                            errors.Add(new NonUniquePayloadUUIDFoundException(payload));
                        } else {
                            foundUUIDs.Add(UUIDValue);
                        }
                    } else if(UUIDKey.Required == true) {
                        errors.Add(new NoRequiredPayloadUUIDKeyFoundException(payload));
                    }
                }

                if(payload.GetIdentifierKey() is PreferenceKey identifierKey) {
                    if(identifierKey.Value is String identifierValue) {
                        if(foundIdentifiers.Contains(identifierValue)) {
                            errors.Add(new NonUniquePayloadIdentifierFoundException(payload));
                        } else {
                            foundIdentifiers.Add(identifierValue);
                        }
                    } else if(identifierKey.Required == true) {
                        errors.Add(new NoRequiredPayloadIdentifierFoundException(payload));
                    }

                    // An identifier equal to its prototype's default value is flagged separately
                    // from the uniqueness check, so one payload can produce two identifier errors.
                    if(identifierKey.Value is String unrealisticIdentifierValue && identifierKey.Prototype.DefaultValue is String defaultValue && unrealisticIdentifierValue == defaultValue) {
                        errors.Add(new IdentifierValueEqualsItsDefaultException(payload));
                    }
                }
            }
            
            return errors;
        }

        /// <summary>
        /// Only the payloads flagged by validation are changed, so the first holder of a shared
        /// value keeps it. The HashSet collapses a payload flagged both as a duplicate and as equal
        /// to its default into one identifier reset.
        /// </summary>
        public void makeIOS15SilentInstallationCompatible() {

            // Validate the profile and find the payloads that would not be permitted on 15 + silent mdm installation because of uuid and identifier issues

            var errors = ValidateReturningErrors();

            var payloadsNeedingUUIDReset = errors.OfType<NonUniquePayloadUUIDFoundException>().Select(exception => exception.CausingPayload);
            var payloadsNeedingIdentifierReset = new HashSet<Payload>(errors.Where(exception => exception is NonUniquePayloadIdentifierFoundException || exception is IdentifierValueEqualsItsDefaultException).Select(exception => exception.CausingPayload).ToList());

            // Fix all uuids

			foreach(var payload in payloadsNeedingUUIDReset) {
				// The resets run after validation has finished, so the new values are not checked
				// again here.
				payload.ResetUUID();
			}

            // Fix all identifiers

			foreach(var payload in payloadsNeedingIdentifierReset) {
				payload.ResetIdentifier();
			}
        }
        #endregion Validation Code

        #region Code to create plist and signed representation of profile

        /// <summary>
        /// This mutates the profile before writing, through makeIOS15SilentInstallationCompatible.
        /// The signing identity is taken from the parameter, not from the property, and error is
        /// null whenever data is returned.
        /// </summary>
        public byte[] Serialize(SigningIdentityDescriptor signingIdentityDescriptor, out Error? error) {
            makeIOS15SilentInstallationCompatible();

            Dictionary<String, object> profilePlist = new Dictionary<String, object>(RootPayload.PayloadDictionary());

            List<Object> profilePayloads = new List<object>();

            foreach(Payload payload in ConfigurationPayloads) {
                profilePayloads.Add(payload.PayloadDictionary());
            }

            // PayloadContent is set on a copy of the root dictionary, overwriting any root key of
            // that name, and holds the payload dictionaries in list order.
            profilePlist["PayloadContent"] = profilePayloads;

            string xmlString;

            try {
                 // Wrapping can throw for values the plist library cannot represent. Such a
                 // failure is returned as an Error and no bytes.
                 xmlString = Claunia.PropertyList.NSObject.Wrap(profilePlist).ToXmlPropertyList();
            } catch (System.Exception exception) {
                error = new Error(exception);
                return null;
            }

            byte[] returnData;

            if(signingIdentityDescriptor is not null) {
                try {
                    returnData = SigningAndEncryption.SigningServices.Sign(xmlString, signingIdentityDescriptor);
                } catch (SigningAndEncryption.SigningServices.SigningError signingError) {
                    // IdentityNotFound gets a specific message, Unknown is passed on bare, and any
                    // other signing code or other exception gets the generic signing-failure
                    // message.
                    if(signingError.ErrorCode == SigningAndEncryption.SigningServices.SigningError.Code.IdentityNotFound) {
                        error = new Error(signingError, brireBex.Properties.WindowsStrings.CannotSaveWithIdentity_SigningError_Info);
                    } else if(signingError.ErrorCode == SigningAndEncryption.SigningServices.SigningError.Code.Unknown) {
                        error = new Error(signingError);                        
                    } else {
                        error = new Error(signingError, brireBex.Properties.WindowsStrings.SaveFailedUnknownSigning_Error_Info);
                    }

                    return null;
                } catch (System.Exception exception) {
                    error = new Error(exception, brireBex.Properties.WindowsStrings.SaveFailedUnknownSigning_Error_Info); 
                    return null;
                }
            } else {
                // An unsigned profile is the XML text encoded as UTF-8 bytes.
                returnData = System.Text.Encoding.UTF8.GetBytes(xmlString);
            }

            error = null;
            return returnData;
        }

        #endregion
        
        /// <summary>
        /// In this class only the SigningIdentityDescriptor setter raises this event. Payload and
        /// key changes go through the separate handler instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
