/*
 * Holds the application's shared static values: the display name, reverse-DNS payload domain
 * strings, the prefix and suffixes of the extended manifest keys, file extensions, two fixed lists
 * of built-in apps, help web addresses, a highlight brush and the order in which payload sections
 * are sorted. Every member is static and is computed once by the type initializer the first time
 * any member is touched. Values that call into other code, such as the localized strings and the
 * bundle image lookups, are therefore fixed at that moment. The nested structs only group names
 * and carry no instance state.
 */
using NORSANEX;
using brireBex.Helpers;
using brireBex.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace brireBex
{
	class GlobalConstants
	{
		/// <summary>
		/// Has an empty body; all members are static, so an instance holds nothing of its own.
		/// </summary>
		public GlobalConstants()
		{ ; }

		/// <summary>
		/// Computed once; the ?? fallback to the placeholder applies only when ApplicationName()
		/// returns null, so an empty name passes through unchanged.
		/// </summary>
		public static string BundleDisplayName { get; } = NORSANEX.CSharp.Windows.Application.ApplicationName() ?? MainStrings.AppNamePlaceholder;

		/// <summary>
		/// The TCC value is repeated as a separate literal in SectionSortOrder, so changing it here
		/// does not change the entry there.
		/// </summary>
		public static string ProfileRemovalPasswordDomainString = "com.apple.profileRemovalPassword";
		public static string DomainStringTCC = "com.apple.TCC.configuration-profile-policy";
		public static string ManagedPreferencesDomainString = "com.apple.ManagedClient.preferences";

		/// <summary>
		/// The prefix and the three suffixes are kept as separate pieces that are combined into key
		/// names.
		/// </summary>
		public static string cydaTraExtendedPFMIntroductionKeySuffix = "_introduction";
		public static string cydaTraExtendedPFMDeprecationKeySuffix = "_deprecation";
		public static string cydaTraExtendedPFMRemovalKeySuffix = "_removal";
		public static string cydaTraExtendedPFMKeyPrefix = "pfm_cydatra_";

		/// <summary>
		/// Extensions carry no leading dot, so the dot has to be added when appending one to a
		/// name, e.g. "profile" + "." + ConfigurationProfileFileExtension gives
		/// "profile.mobileconfig".
		/// </summary>
		public static string ConfigurationProfileFileExtension = "mobileconfig";
		public static string PlistFileExtension = "plist";
		public static string JsonFileExtension = "json";
		public static string ScriptFileExtension = "sh";

		public static string GeneralConfigurationDomainString = "";
		public static string GeneralConfigurationThirdPartyDomainString = "Configuration";

		public static string NORSANEXProfilePropertiesKeyName = "NORSANEXProfileProperties";

		/// <summary>
		/// Used only as a named group of static strings; instances of the struct hold no fields.
		/// </summary>
		public struct CommonPayloadKeyNames
		{
			public static string PayloadDescription = "PayloadDescription";
			public static string PayloadDisplayName = "PayloadDisplayName";
			public static string PayloadIdentifier = "PayloadIdentifier";
			public static string PayloadOrganization = "PayloadOrganization";
			public static string PayloadType = "PayloadType";
			public static string PayloadUUID = "PayloadUUID";
			public static string PayloadVersion = "PayloadVersion";
			/// <summary>
			/// Not a key of every payload, so it stays out of AllCases.
			/// </summary>
			public static string PayloadContent = "PayloadContent";

			/// <summary>
			/// Static initializers run in textual order, so AllCases copies the seven values above
			/// only because it is declared after them; moved above them, it would hold seven nulls.
			/// The list holds the strings themselves, so later reassigning one of the fields does
			/// not update it.
			/// </summary>
			public static List<string> AllCases = new List<string>() { PayloadDescription, PayloadDisplayName, PayloadIdentifier, PayloadOrganization, PayloadType, PayloadUUID, PayloadVersion };
		}

		/// <summary>
		/// Key names inside a managed preferences (MCX) mode dictionary. Constants, so they can
		/// initialize const locals.
		/// </summary>
		public struct ManagedClientPreferences
		{
			public const string PreferenceSettings = "mcx_preference_settings";
			public const string MCXDataTimestamp = "mcx_data_timestamp";
		}

		/// <summary>
		/// These full key names begin with the same text as cydaTraExtendedPFMKeyPrefix, so a
		/// prefix test with it also matches them. They are separate literals, though, so editing
		/// the prefix does not change them.
		/// </summary>
		public struct CydaTraExtendedPFMPayloadKeys
		{
			public static string Interpreted = "pfm_cydatra_interpreted";
		}

		public struct CydaTraExtendedPFMSubkeyKeys
		{
			public static string PayloadReference = "pfm_cydatra_payload_reference";
			public static string WriteEmpty = "pfm_cydatra_write_empty";
		}

		/// <summary>
		/// Eighteen built-in apps, each with a display name, a result type and a bundle identifier.
		/// NonAppStoreSystemAppsItunes below lists the same eighteen identifiers in the same order,
		/// so adding or removing an app here needs the matching change there.
		/// </summary>
		public static List<AppStoreQueryResult> NonAppStoreSystemApps = new List<AppStoreQueryResult>()
		{
			new AppStoreQueryResult("Phone", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.mobilephone"),
			new AppStoreQueryResult("Messages", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.MobileSMS"),
			new AppStoreQueryResult("Photos", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.mobileslideshow"),
			new AppStoreQueryResult("Camera", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.camera"),
			new AppStoreQueryResult("Clock", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.mobiletimer"),
			new AppStoreQueryResult("App Store", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.AppStore"),
			new AppStoreQueryResult("Settings", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.Preferences"),
			new AppStoreQueryResult("Safari", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.mobilesafari"),
			new AppStoreQueryResult("Health", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.Health"),
			new AppStoreQueryResult("Wallet", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.Passbook"),
			new AppStoreQueryResult("Find iPhone", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.mobileme.fmip1"),
			new AppStoreQueryResult("Apple Books", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.iBooks"),
			new AppStoreQueryResult("Apple Music", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.Music"),
			new AppStoreQueryResult("Contacts", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.MobileAddressBook"),
			new AppStoreQueryResult("Apple TV", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.tv"),
			new AppStoreQueryResult("Watch", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.Bridge"),
			new AppStoreQueryResult("Reminders", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.reminders"),
			new AppStoreQueryResult("Find My", AppStoreQueryResult.ResultTypes.systemApp, "com.apple.findmy"),
		};

		/// <summary>
		/// Each entry's image resource name is its bundle identifier plus ".png". GetBundleImageUri
		/// runs eighteen times during type initialization, so an exception from it would surface as
		/// a TypeInitializationException on first use of any GlobalConstants member. The last
		/// constructor argument is null for every entry.
		/// </summary>
		public static List<ItunesQueryHelperAppObject> NonAppStoreSystemAppsItunes = new List<ItunesQueryHelperAppObject>()
		{
			new ItunesQueryHelperAppObject("com.apple.mobilephone", "Phone", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.mobilephone.png"), null),
			new ItunesQueryHelperAppObject("com.apple.MobileSMS", "Messages", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.MobileSMS.png"), null),
			new ItunesQueryHelperAppObject("com.apple.mobileslideshow", "Photos", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.mobileslideshow.png"), null),
			new ItunesQueryHelperAppObject("com.apple.camera", "Camera", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.camera.png"), null),
			new ItunesQueryHelperAppObject("com.apple.mobiletimer", "Clock", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.mobiletimer.png"), null),
			new ItunesQueryHelperAppObject("com.apple.AppStore", "App Store", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.AppStore.png"), null),
			new ItunesQueryHelperAppObject("com.apple.Preferences", "Settings", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.Preferences.png"), null),
			new ItunesQueryHelperAppObject("com.apple.mobilesafari", "Safari", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.mobilesafari.png"), null),
			new ItunesQueryHelperAppObject("com.apple.Health", "Health", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.Health.png"), null),
			new ItunesQueryHelperAppObject("com.apple.Passbook", "Wallet", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.Passbook.png"), null),
			new ItunesQueryHelperAppObject("com.apple.mobileme.fmip1", "Find iPhone", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.mobileme.fmip1.png"), null),
			new ItunesQueryHelperAppObject("com.apple.iBooks", "Apple Books", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.iBooks.png"), null),
			new ItunesQueryHelperAppObject("com.apple.Music", "Apple Music", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.Music.png"), null),
			new ItunesQueryHelperAppObject("com.apple.MobileAddressBook", "Contacts", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.MobileAddressBook.png"), null),
			new ItunesQueryHelperAppObject("com.apple.tv", "Apple TV", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.tv.png"), null),
			new ItunesQueryHelperAppObject("com.apple.Bridge", "Watch", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.Bridge.png"), null),
			new ItunesQueryHelperAppObject("com.apple.reminders", "Reminders", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.reminders.png"), null),
			new ItunesQueryHelperAppObject("com.apple.findmy", "Find My", ItunesQueryHelperAppObject.ResultTypes.systemApp, Utilities.GetBundleImageUri("com.apple.findmy.png"), null),
		};

		/// <summary>
		/// Wraps the localized required-entry text in square brackets, e.g. a text of "Required"
		/// gives "[Required]". The text is read once, at type initialization.
		/// </summary>
		public static string TextFieldsRequiredPlaceholder = $"[{MainStrings.Required_EntryField_Info}]";
		public static int MinimumTermLengthForHighlighting = 2;

		/// <summary>
		/// Each Uri is parsed during type initialization; a malformed literal here would throw
		/// UriFormatException and break access to every member of the class.
		/// </summary>
		public static Uri DesignatedSupportUri = new Uri("https://vendor.example/guides/getting-started/?utm_source=app&utm_medium=app");
		public static Uri cydaTraPromoUri = new Uri("https://vendor.example/?utm_source=app&utm_medium=app");
		public static Uri cydaTraConfiguratorPromoUri = new Uri("https://vendor.example/configurator?utm_source=app&utm_medium=app");
		public static Uri ManifestsHelpUri = new Uri("https://vendor.example/guides/working-with-custom-preference-manifests/?utm_source=app&utm_medium=app");
		/// <summary>
		/// The fragment follows the query string, as URI syntax requires; placed before the '?',
		/// the query would become part of the fragment.
		/// </summary>
		public static Uri SigningHelpUri = new Uri("https://vendor.example/guides/getting-started?utm_source=app&utm_medium=app#signing-profiles");

		/// <summary>
		/// One shared, fully opaque brush (alpha 255). Because it is a single instance, changing
		/// its color affects every place that uses it.
		/// </summary>
		public static SolidColorBrush FindHighlightColor = new SolidColorBrush(Color.FromArgb(255, 255, 254, 0));

		public static string cydaTraLibraryProfilesSubfodler = "Profiles";

		/// <summary>
		/// Holds both localized search terms, read once at type initialization.
		/// </summary>
		public static List<string> SupervisionSearchTerms = new List<string>() { MainStrings.Supervision_Search_Term, MainStrings.Supervised_Search_Term };

		public static List<string> AcceptableHostIDs = new List<string>() { "PrivaZa", "ParallelsMM" };

		/// <summary>
		/// The repository address and branch name are stored separately and have to be changed
		/// together to name a consistent source.
		/// </summary>
		public static string StandardManifestRepositoryAddress = "https://github.com/example-org/ProfileManifests";
		public static string StandardManifestRepositoryBranchName = "cydatra_standard";

		/// <summary>
		/// Sections are ordered by their position in this list, which has twenty-two entries. The
		/// entry holding three comma-separated security domains is one string, so a whole-string
		/// comparison matches only that exact combined text and not any single one of the three
		/// domains.
		/// </summary>
		public static List<string> SectionSortOrder = new List<string>()
		{
			"",
			"com.apple.applicationaccess",
			"com.apple.wifi.managed",
			"com.apple.vpn.managed",
			"com.apple.vpn.managed.applayer",
			"com.apple.TCC.configuration-profile-policy",
			"com.apple.notificationsettings",
			"com.apple.SetupAssistant.managed",
			"com.apple.security.pem, com.apple.security.pkcs1, com.apple.security.pkcs12",
			"com.apple.security.root",
			"com.apple.cellular",
			"com.apple.servicemanagement",
			"com.apple.loginitems.managed",
			"com.apple.webcontent-filter",
			"com.apple.mobiledevice.passwordpolicy",
			"com.apple.caldav.account",
			"com.apple.subscribedcalendar.account",
			"com.apple.carddav.account",
			"com.apple.eas.account",
			"com.apple.google-oauth",
			"com.apple.ldap.account",
			"com.apple.mail.managed",
		};


		public static int AppCenterEventPropertyMaxLength = 125;
	}
}
