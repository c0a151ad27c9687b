/*
 * Gives typed access to per-user application settings through one shared Default instance. Each
 * property reads and writes the base class's string-keyed store and casts the stored object to its
 * declared type. Until a value is set, the property returns its DefaultSettingValue text converted
 * to that type. Values are user-scoped, so changes outlast the process only after Save is called
 * on the base class.
 */
namespace brireBex.Properties {
    
    /// <summary>
    ///   The application's user settings. Each property's DefaultSettingValue is its factory default;
    ///   the code reads some of them back as strings through Properties[name].DefaultValue.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized; every caller shares this one object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Always returns the same instance, which is created once when the class initializes.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// UserScopedSetting makes the value per user and writable, while an application-scoped
        /// setting would be read-only. The default text "True" converts to true, so a new user
        /// starts with true. DebuggerNonUserCode makes the debugger step over these accessors.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool settingsMigrationRequired {
            get {
                // The key string must equal the property name exactly; any other key throws when
                // the getter runs, because no such setting exists.
                return ((bool)(this["settingsMigrationRequired"]));
            }
            set {
                // The base class raises SettingChanging before storing, and a handler that cancels
                // it leaves the old value in place.
                this["settingsMigrationRequired"] = value;
            }
        }
        
        /// <summary>
        /// Held as plain text. Nothing here checks its format, so the getter returns whatever text
        /// the setter received.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastLaunchedBundleShortVersionString {
            get {
                return ((string)(this["lastLaunchedBundleShortVersionString"]));
            }
            set {
                this["lastLaunchedBundleShortVersionString"] = value;
            }
        }
        
        /// <summary>
        /// The text "False" converts to false, so this flag is off for a new user until it is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool preferencesDefaultsOmitDefaultProperties {
            get {
                // The cast unboxes a bool. The base class supplies the converted default, so a new
                // user gets false rather than a missing value.
                return ((bool)(this["preferencesDefaultsOmitDefaultProperties"]));
            }
            set {
                this["preferencesDefaultsOmitDefaultProperties"] = value;
            }
        }
        
        /// <summary>
        /// Also off by default. Each flag has its own key, so setting one never changes the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool preferencesDefaultsUnsetDefaultBooleans {
            get {
                return ((bool)(this["preferencesDefaultsUnsetDefaultBooleans"]));
            }
            set {
                this["preferencesDefaultsUnsetDefaultBooleans"] = value;
            }
        }
        
        /// <summary>
        /// Stored as one string. The three properties after it keep related parts under separate
        /// keys, and this class does not keep them in step.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string preferencesDefaultsSigningIdentity {
            get {
                return ((string)(this["preferencesDefaultsSigningIdentity"]));
            }
            set {
                this["preferencesDefaultsSigningIdentity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string preferencesDefaultsSigningIdentity_Thumbprint {
            // Read and written on its own; changing it leaves preferencesDefaultsSigningIdentity
            // and the other parts as they were.
            get {
                return ((string)(this["preferencesDefaultsSigningIdentity_Thumbprint"]));
            }
            set {
                this["preferencesDefaultsSigningIdentity_Thumbprint"] = value;
            }
        }
        
        /// <summary>
        /// Held as text exactly as given; this class applies no parsing or formatting.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string preferencesDefaultsSigningIdentity_SerialNumber {
            get {
                return ((string)(this["preferencesDefaultsSigningIdentity_SerialNumber"]));
            }
            set {
                this["preferencesDefaultsSigningIdentity_SerialNumber"] = value;
            }
        }
        
        /// <summary>
        /// A null assigned through the setter reads back as null, since the string cast accepts
        /// null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string preferencesDefaultsSigningIdentity_IssuerDN {
            get {
                return ((string)(this["preferencesDefaultsSigningIdentity_IssuerDN"]));
            }
            set {
                this["preferencesDefaultsSigningIdentity_IssuerDN"] = value;
            }
        }
        
        /// <summary>
        /// Unlike most string settings here, this one starts with non-empty text. Assigning a new
        /// value does not change the declared default written in the attribute.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("com.example")]
        public string preferencesDefaultsIdentifierPrefix {
            get {
                return ((string)(this["preferencesDefaultsIdentifierPrefix"]));
            }
            set {
                this["preferencesDefaultsIdentifierPrefix"] = value;
            }
        }
        
        /// <summary>
        /// Per-user text that is written to the user's settings file only when the base class's
        /// Save runs.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string preferencesDefaultsOrganizationName {
            get {
                return ((string)(this["preferencesDefaultsOrganizationName"]));
            }
            set {
                this["preferencesDefaultsOrganizationName"] = value;
            }
        }
        
        /// <summary>
        /// Plain text of any length; nothing in this class limits or checks it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string preferencesDefaultsConsentText {
            get {
                return ((string)(this["preferencesDefaultsConsentText"]));
            }
            set {
                this["preferencesDefaultsConsentText"] = value;
            }
        }
        
        /// <summary>
        /// Starts as "online". It is stored as free text, so any other string can be set and comes
        /// back unchanged, with no check against a set of allowed types.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("online")]
        public string manifestRepositoryType {
            get {
                return ((string)(this["manifestRepositoryType"]));
            }
            set {
                this["manifestRepositoryType"] = value;
            }
        }
        
        /// <summary>
        /// Starts with a repository address. The setter accepts any string, including one that is
        /// not a well-formed address.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://github.com/example-org/ProfileManifests")]
        public string onlineManifestRepositoryAddress {
            get {
                return ((string)(this["onlineManifestRepositoryAddress"]));
            }
            set {
                this["onlineManifestRepositoryAddress"] = value;
            }
        }
        
        /// <summary>
        /// Saved under its own key, separately from onlineManifestRepositoryAddress, so changing
        /// one does not reset the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("cydatra_standard")]
        public string onlineManifestRepositoryBranchName {
            get {
                return ((string)(this["onlineManifestRepositoryBranchName"]));
            }
            set {
                this["onlineManifestRepositoryBranchName"] = value;
            }
        }
        
        /// <summary>
        /// "False" converts to false, so this flag starts off.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool maximizeNonStandardManifestCompatibility {
            get {
                return ((bool)(this["maximizeNonStandardManifestCompatibility"]));
            }
            set {
                this["maximizeNonStandardManifestCompatibility"] = value;
            }
        }
        
        /// <summary>
        /// A folder path kept as text; this class does not check whether the folder exists.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string userManifestFolder {
            get {
                return ((string)(this["userManifestFolder"]));
            }
            set {
                this["userManifestFolder"] = value;
            }
        }
        
        /// <summary>
        /// Path text with no check on existence or form. Setting it here moves no files.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string localRepositoryPath {
            get {
                return ((string)(this["localRepositoryPath"]));
            }
            set {
                this["localRepositoryPath"] = value;
            }
        }
        
        /// <summary>
        /// Holds whatever path text the setter receives, and keeps it across runs once it is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastSelectedSavePath {
            get {
                return ((string)(this["lastSelectedSavePath"]));
            }
            set {
                this["lastSelectedSavePath"] = value;
            }
        }
        
        /// <summary>
        /// Kept as one string rather than a typed value, so any structure inside it is left to
        /// callers to parse.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string bundledToOnlineResultsFiltering {
            get {
                return ((string)(this["bundledToOnlineResultsFiltering"]));
            }
            set {
                this["bundledToOnlineResultsFiltering"] = value;
            }
        }
        
        /// <summary>
        /// The default text converts to DateTime.MinValue, the earliest representable time, so any
        /// real time compares as later.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01/01/0001 00:00:00")]
        public global::System.DateTime lastShownOnlineManifestsUpdates {
            get {
                // Unboxing requires a stored DateTime; a stored null would throw here, unlike in
                // the string getters.
                return ((global::System.DateTime)(this["lastShownOnlineManifestsUpdates"]));
            }
            set {
                this["lastShownOnlineManifestsUpdates"] = value;
            }
        }
        
        /// <summary>
        /// Starts false for a new user and keeps the last value set once it is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastChoiceResetIdentifiersOnSaveAs {
            get {
                return ((bool)(this["lastChoiceResetIdentifiersOnSaveAs"]));
            }
            set {
                this["lastChoiceResetIdentifiersOnSaveAs"] = value;
            }
        }
        
        /// <summary>
        /// Starts false, and this flag is independent of the other noticeSuppress flags.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool noticeSuppressOnlineManifestsUpdated {
            get {
                return ((bool)(this["noticeSuppressOnlineManifestsUpdated"]));
            }
            set {
                this["noticeSuppressOnlineManifestsUpdated"] = value;
            }
        }
        
        /// <summary>
        /// Another separate flag that starts false; setting it changes no other setting.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool noticeSuppressMalformedPayloadsRemoved {
            get {
                return ((bool)(this["noticeSuppressMalformedPayloadsRemoved"]));
            }
            set {
                this["noticeSuppressMalformedPayloadsRemoved"] = value;
            }
        }
        
        /// <summary>
        /// "False" converts to false, so this starts off until a value is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool noticeSuppressProfileInvalid {
            get {
                return ((bool)(this["noticeSuppressProfileInvalid"]));
            }
            set {
                this["noticeSuppressProfileInvalid"] = value;
            }
        }
        
        /// <summary>
        /// Starts false and, like every flag here, lasts past the run only after Save.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool noticeSuppressReloadProfileOnRepositoryChange {
            get {
                return ((bool)(this["noticeSuppressReloadProfileOnRepositoryChange"]));
            }
            set {
                this["noticeSuppressReloadProfileOnRepositoryChange"] = value;
            }
        }
        
        /// <summary>
        /// Starts false and sits under its own key like the other notice flags.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool noticeSuppressSavedToCydaTraLibrary {
            get {
                return ((bool)(this["noticeSuppressSavedToCydaTraLibrary"]));
            }
            set {
                this["noticeSuppressSavedToCydaTraLibrary"] = value;
            }
        }
        
        /// <summary>
        /// First of five Targeting, Min and Max groups, one per platform name. Each group is three
        /// independent keys, and this flag starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastChoiceValidationSettingsTargetingMacOS {
            get {
                return ((bool)(this["lastChoiceValidationSettingsTargetingMacOS"]));
            }
            set {
                this["lastChoiceValidationSettingsTargetingMacOS"] = value;
            }
        }
        
        /// <summary>
        /// Min and Max are stored as text, so nothing here parses them or checks that Min is not
        /// above Max. For example, Min "14" and Max "12" are saved exactly as given.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsMacOSMin {
            get {
                return ((string)(this["lastChoiceValidationSettingsMacOSMin"]));
            }
            set {
                this["lastChoiceValidationSettingsMacOSMin"] = value;
            }
        }
        
        /// <summary>
        /// The Max value of this group is independent of its Min and of its Targeting flag.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsMacOSMax {
            get {
                return ((string)(this["lastChoiceValidationSettingsMacOSMax"]));
            }
            set {
                this["lastChoiceValidationSettingsMacOSMax"] = value;
            }
        }
        
        /// <summary>
        /// Same pattern as the group above for the next platform name; the flag starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastChoiceValidationSettingsTargetingIOS {
            get {
                return ((bool)(this["lastChoiceValidationSettingsTargetingIOS"]));
            }
            set {
                this["lastChoiceValidationSettingsTargetingIOS"] = value;
            }
        }
        
        /// <summary>
        /// Text only; no version format is enforced.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsIOSMin {
            get {
                return ((string)(this["lastChoiceValidationSettingsIOSMin"]));
            }
            set {
                this["lastChoiceValidationSettingsIOSMin"] = value;
            }
        }
        
        /// <summary>
        /// Saved under its own key; changing it leaves the Min value alone.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsIOSMax {
            get {
                return ((string)(this["lastChoiceValidationSettingsIOSMax"]));
            }
            set {
                this["lastChoiceValidationSettingsIOSMax"] = value;
            }
        }
        
        /// <summary>
        /// The third Targeting flag, which starts false like the others.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastChoiceValidationSettingsTargetingTvOS {
            get {
                return ((bool)(this["lastChoiceValidationSettingsTargetingTvOS"]));
            }
            set {
                this["lastChoiceValidationSettingsTargetingTvOS"] = value;
            }
        }
        
        /// <summary>
        /// Free text; the getter returns it unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsTvOSMin {
            get {
                return ((string)(this["lastChoiceValidationSettingsTvOSMin"]));
            }
            set {
                this["lastChoiceValidationSettingsTvOSMin"] = value;
            }
        }
        
        /// <summary>
        /// Independent of the Min value and the Targeting flag above.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsTvOSMax {
            get {
                return ((string)(this["lastChoiceValidationSettingsTvOSMax"]));
            }
            set {
                this["lastChoiceValidationSettingsTvOSMax"] = value;
            }
        }
        
        /// <summary>
        /// The fourth Targeting flag, which also starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastChoiceValidationSettingsTargetingVisionOS {
            get {
                return ((bool)(this["lastChoiceValidationSettingsTargetingVisionOS"]));
            }
            set {
                this["lastChoiceValidationSettingsTargetingVisionOS"] = value;
            }
        }
        
        /// <summary>
        /// Held as text with no range check.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsVisionOSMin {
            get {
                return ((string)(this["lastChoiceValidationSettingsVisionOSMin"]));
            }
            set {
                this["lastChoiceValidationSettingsVisionOSMin"] = value;
            }
        }
        
        /// <summary>
        /// Stored separately; nothing compares it with the Min value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsVisionOSMax {
            get {
                return ((string)(this["lastChoiceValidationSettingsVisionOSMax"]));
            }
            set {
                this["lastChoiceValidationSettingsVisionOSMax"] = value;
            }
        }
        
        /// <summary>
        /// The last Targeting flag, which starts false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastChoiceValidationSettingsTargetingWatchOS {
            get {
                return ((bool)(this["lastChoiceValidationSettingsTargetingWatchOS"]));
            }
            set {
                this["lastChoiceValidationSettingsTargetingWatchOS"] = value;
            }
        }
        
        /// <summary>
        /// Text as given; nothing here parses it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsWatchOSMin {
            get {
                return ((string)(this["lastChoiceValidationSettingsWatchOSMin"]));
            }
            set {
                this["lastChoiceValidationSettingsWatchOSMin"] = value;
            }
        }
        
        /// <summary>
        /// The final Max value, also plain text with no check against its Min.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastChoiceValidationSettingsWatchOSMax {
            get {
                return ((string)(this["lastChoiceValidationSettingsWatchOSMax"]));
            }
            set {
                this["lastChoiceValidationSettingsWatchOSMax"] = value;
            }
        }
        
        /// <summary>
        /// The only lastChoiceValidation flag that starts true, because its default text is "True".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool lastChoiceValidationSettingsDeprecationInvalidates {
            get {
                return ((bool)(this["lastChoiceValidationSettingsDeprecationInvalidates"]));
            }
            set {
                this["lastChoiceValidationSettingsDeprecationInvalidates"] = value;
            }
        }
        
        /// <summary>
        /// Starts false and is independent of the Deprecation flag above.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool lastChoiceValidationSettingsSupervisionInvalidates {
            get {
                return ((bool)(this["lastChoiceValidationSettingsSupervisionInvalidates"]));
            }
            set {
                this["lastChoiceValidationSettingsSupervisionInvalidates"] = value;
            }
        }
        
        /// <summary>
        ///   The update feed's address; a run or test points it at a stand-in on this machine.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://downloads.example/profile-editor-windows-appcast.xml")]
        public string updateFeedAddress {
            // Returns the set value for this user, or the attribute's address when none has been
            // set.
            get {
                return ((string)(this["updateFeedAddress"]));
            }
            // Assigning changes where later reads point; the new address outlasts this run only
            // after Save.
            set {
                this["updateFeedAddress"] = value;
            }
        }
        
        /// <summary>
        ///   Address of the app store's search; a run or test points it at a stand-in on this machine.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://itunes.apple.com/search")]
        public string itunesSearchAddress {
            // Returns the stored search address text, or the default address when nothing has been
            // set.
            get {
                return ((string)(this["itunesSearchAddress"]));
            }
            // The setter accepts any string and performs no check that the address is well formed.
            set {
                this["itunesSearchAddress"] = value;
            }
        }
        
        /// <summary>
        ///   Base address of manifest repository archive downloads; a run or test points it at a stand-in
        ///   on this machine.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://github.com")]
        public string gitHubDownloadAddress {
            // Returns the base address text, or its default when unset; callers build the full
            // download addresses from it.
            get {
                return ((string)(this["gitHubDownloadAddress"]));
            }
            // A new base address affects only reads that happen after it is set, and it persists
            // only after Save.
            set {
                this["gitHubDownloadAddress"] = value;
            }
        }
    }
}
