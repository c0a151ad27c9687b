/*
 * Defines the application's routed UI commands as shared singletons, each pairing display text, a
 * command name and, for many of them, a default keyboard shortcut. Each command is built once in a
 * static readonly field when the class initializes. A matching read-only property returns that
 * same instance on every access. Menus, shortcuts and CommandBinding handlers elsewhere all meet
 * on these objects, and the class holds no handlers or other state of its own.
 */
namespace brireBex {

	using Properties;

	using System.Windows.Input;

	/// <summary>
	/// All fields are initialized together when the class is first touched. If any initializer
	/// throws, for example a KeyGesture built from a key and modifier set WPF rejects, the whole
	/// type fails to initialize and no command here can be read.
	/// </summary>
	public static class GlobalCommands {

		/// <summary>
		/// The arguments are display text, command name, owner type and default gestures. The
		/// resource text is read once, at type initialization, so the command keeps the text of the
		/// UI culture current at that moment. Ctrl+Alt+S is used, and no command in this class
		/// binds plain Ctrl+S.
		/// </summary>
		private static readonly RoutedUICommand
			saveToCydaTraLibrary =
				new RoutedUICommand(
					WindowsStrings.Preferences_Command_Info,
					"SaveToCydaTraLibrary",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.S,
							ModifierKeys.Control|ModifierKeys.Alt
						)
					}
				);

		/// <summary>
		/// Returning the stored instance matters because WPF matches a CommandBinding to its
		/// command by reference. A property that built a new RoutedUICommand on each call would
		/// never reach a handler.
		/// </summary>
		public static RoutedUICommand SaveToCydaTraLibrary => saveToCydaTraLibrary;

		/// <summary>
		/// The third KeyGesture argument is the display string, so menus show "Ctrl+," instead of
		/// text derived from the OemComma key value. The other gestures give no display string.
		/// </summary>
		private static readonly RoutedUICommand
			preferences =
				new RoutedUICommand(
					WindowsStrings.Preferences_Command_Info,
					"Preferences",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.OemComma,
							ModifierKeys.Control,
							"Ctrl+,"
						)
					}
				);

		public static RoutedUICommand Preferences => preferences;

		/// <summary>
		/// Ctrl+Shift+A. Letter shortcuts in this class pair each letter with a distinct modifier
		/// set, so changing one modifier can collide with another command.
		/// </summary>
		private static readonly RoutedUICommand
			addNewPayload =
				new RoutedUICommand(
					WindowsStrings.AddNewPayload_Command_Info,
					"AddNewPayload",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.A,
							ModifierKeys.Control|ModifierKeys.Shift
						)
					}
				);

		public static RoutedUICommand AddNewPayload => addNewPayload;

		/// <summary>
		/// Ctrl+Shift+R. ToggleRequirementTagDisplay uses R with Ctrl+Alt, so the Shift versus Alt
		/// modifier alone separates the two.
		/// </summary>
		private static readonly RoutedUICommand
			removePayload =
				new RoutedUICommand(
					WindowsStrings.RemovePayload_Command_Info,
					"RemovePayload",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.R,
							ModifierKeys.Control|ModifierKeys.Shift
						)
					}
				);

		public static RoutedUICommand RemovePayload => removePayload;

		/// <summary>
		/// Ctrl+Shift+X. Adding Alt to the same key gives ExportAsScript, traced as X with Ctrl,
		/// Alt and Shift.
		/// </summary>
		private static readonly RoutedUICommand
			exportAsPlist =
				new RoutedUICommand(
					WindowsStrings.ExportAsPlist_Command_Info,
					"ExportAsPlist",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.X,
							ModifierKeys.Control|ModifierKeys.Shift
						)
					}
				);

		public static RoutedUICommand ExportAsPlist => exportAsPlist;

		/// <summary>
		/// No gesture collection is passed, so this command has no default shortcut. Any key
		/// binding for it has to be declared where the command is used.
		/// </summary>
		private static readonly RoutedUICommand
			exportAsJSON =
				new RoutedUICommand(
					WindowsStrings.ExportAsJSON_Command_Info,
					"ExportAsJSON",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand ExportAsJSON => exportAsJSON;

		/// <summary>
		/// The text comes from MainStrings rather than WindowsStrings, and like the JSON variant
		/// below it has no shortcut.
		/// </summary>
		private static readonly RoutedUICommand
			copyAsPlist =
				new RoutedUICommand(
					MainStrings.CopyAsPlist_PayloadOptionsMenu_Item,
					"CopyAsPlist",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand CopyAsPlist => copyAsPlist;

		private static readonly RoutedUICommand
			copyAsJSON =
				new RoutedUICommand(
					MainStrings.CopyAsJSON_PayloadOptionsMenu_Item,
					"CopyAsJSON",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand CopyAsJSON => copyAsJSON;

		/// <summary>
		/// Ctrl+Alt+Shift+X, a superset of ExportAsPlist's modifiers on the same key.
		/// </summary>
		private static readonly RoutedUICommand
			exportAsScript =
				new RoutedUICommand(
					WindowsStrings.ExportAsScript_Command_Info,
					"ExportAsScript",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.X,
							ModifierKeys.Control|ModifierKeys.Alt|ModifierKeys.Shift
						)
					}
				);

		public static RoutedUICommand ExportAsScript => exportAsScript;

		/// <summary>
		/// Ctrl+Shift+M. ImportFromProfile below adds Alt to the same key and modifiers.
		/// </summary>
		private static readonly RoutedUICommand
			importFromPlist =
				new RoutedUICommand(
					WindowsStrings.ImportFromPlist_Command_Info,
					"ImportFromPlist",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.M,
							ModifierKeys.Control|ModifierKeys.Shift
						)
					}
				);

		public static RoutedUICommand ImportFromPlist => importFromPlist;

		private static readonly RoutedUICommand
			importFromProfile =
				new RoutedUICommand(
					WindowsStrings.ImportFromProfile_Command_Info,
					"ImportFromProfile",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.M,
							ModifierKeys.Control|ModifierKeys.Shift|ModifierKeys.Alt
						)
					}
				);

		public static RoutedUICommand ImportFromProfile => importFromProfile;

		/// <summary>
		/// No shortcut, and the same holds for ResetAllIdentifiers.
		/// </summary>
		private static readonly RoutedUICommand
			showInFileExplorer =
				new RoutedUICommand(
					WindowsStrings.ShowInFileExplorer_Command_Info,
					"ShowInFileExplorer",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand ShowInFileExplorer => showInFileExplorer;

		private static readonly RoutedUICommand
			resetAllIdentifiers =
				new RoutedUICommand(
					WindowsStrings.ResetAllIdentifiers_Command_Info,
					"ResetAllIdentifiers",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand ResetAllIdentifiers => resetAllIdentifiers;

		/// <summary>
		/// The platform filters use Ctrl with the top-row digit keys. D1 is iOS, D2 macOS, D3 tvOS,
		/// D4 visionOS and D5 watchOS, which is not the declaration order. The D keys are distinct
		/// from the NumPad keys, so numeric-keypad digits do not trigger these gestures.
		/// </summary>
		private static readonly RoutedUICommand
			filterMacOS =
				new RoutedUICommand(
					WindowsStrings.FilterMacOS_Command_Info,
					"FilterMacOS",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.D2,
							ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand FilterMacOS => filterMacOS;

		private static readonly RoutedUICommand
			filterIOS =
				new RoutedUICommand(
					WindowsStrings.FilterIOS_Command_Info,
					"FilterIOS",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.D1,
							ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand FilterIOS => filterIOS;

		private static readonly RoutedUICommand
			filterTvOS =
				new RoutedUICommand(
					WindowsStrings.FilterTvOS_Command_Info,
					"FilterTvOS",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.D3,
							ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand FilterTvOS => filterTvOS;

		private static readonly RoutedUICommand
			filterVisionOS =
				new RoutedUICommand(
					WindowsStrings.FilterVisionOS_Command_Info,
					"FilterVisionOS",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.D4,
							ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand FilterVisionOS => filterVisionOS;

		private static readonly RoutedUICommand
			filterWatchOS =
				new RoutedUICommand(
					WindowsStrings.FilterWatchOS_Command_Info,
					"FilterWatchOS",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.D5,
							ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand FilterWatchOS => filterWatchOS;

		/// <summary>
		/// Ctrl+Alt+0. The added Alt keeps it apart from the Ctrl-only digit gestures of the
		/// platform filters.
		/// </summary>
		private static readonly RoutedUICommand
			showConfiguredOnly =
				new RoutedUICommand(
					WindowsStrings.ConfiguredOnly_Command_Info,
					"ShowConfiguredOnly",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.D0,
							ModifierKeys.Alt|ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand ShowConfiguredOnly => showConfiguredOnly;

		/// <summary>
		/// The display toggles share Ctrl+Alt with different letters: N here, U for supervision, R
		/// for requirement, P for platform and D for boolean descriptions.
		/// </summary>
		private static readonly RoutedUICommand
			togglePropertyNameDisplay =
				new RoutedUICommand(
					WindowsStrings.Names_Command_Info,
					"TogglePropertyNameDisplay",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.N,
							ModifierKeys.Alt|ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand TogglePropertyNameDisplay => togglePropertyNameDisplay;

		private static readonly RoutedUICommand
			toggleSupervisionTagDisplay =
				new RoutedUICommand(
					WindowsStrings.Names_Command_Info,
					"ToggleSupervisionTagDisplay",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.U,
							ModifierKeys.Alt|ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand ToggleSupervisionTagDisplay => toggleSupervisionTagDisplay;

		private static readonly RoutedUICommand
			toggleRequirementTagDisplay =
				new RoutedUICommand(
					WindowsStrings.Names_Command_Info,
					"ToggleRequirementTagDisplay",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.R,
							ModifierKeys.Alt|ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand ToggleRequirementTagDisplay => toggleRequirementTagDisplay;

		private static readonly RoutedUICommand
			togglePlatformTagDisplay =
				new RoutedUICommand(
					WindowsStrings.Names_Command_Info,
					"TogglePlatformTagDisplay",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.P,
							ModifierKeys.Alt|ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand TogglePlatformTagDisplay => togglePlatformTagDisplay;

		/// <summary>
		/// Unlike the other tag toggles, this one has no default shortcut.
		/// </summary>
		private static readonly RoutedUICommand
			togglePlatformTagsWhenDifferentFromPayload =
				new RoutedUICommand(
					WindowsStrings.Names_Command_Info,
					"TogglePlatformTagsWhenDifferentFromPayload",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand TogglePlatformTagsWhenDifferentFromPayload => togglePlatformTagsWhenDifferentFromPayload;

		/// <summary>
		/// Ctrl+Alt+D. Duplicate uses D with Ctrl only, so Alt is what distinguishes them.
		/// </summary>
		private static readonly RoutedUICommand
			toggleBooleanDescriptionDisplay =
				new RoutedUICommand(
					WindowsStrings.Toggle_Boolean_Descriptions_Command_Info,
					"ToggleBooleanDescriptionDisplay",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.D,
							ModifierKeys.Alt|ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand ToggleBooleanDescriptionDisplay => toggleBooleanDescriptionDisplay;

		/// <summary>
		/// Updates and About carry no shortcut.
		/// </summary>
		private static readonly RoutedUICommand
			updates =
				new RoutedUICommand(
					WindowsStrings.Updates_Command_Info,
					"Updates",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand Updates => updates;

		private static readonly
			RoutedUICommand
				about =
				new RoutedUICommand(
					WindowsStrings.About_Command_Info,
					"About",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand About => about;

		/// <summary>
		/// No shortcut is defined, so any key that triggers this has to be bound where the command
		/// is consumed.
		/// </summary>
		private static readonly RoutedUICommand
			editNextRow =
				new RoutedUICommand(
					WindowsStrings.EditNextRow_Command_Info,
					"EditNextRow",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand EditNextRow => editNextRow;

		/// <summary>
		/// This command and the next three take their text from MainStrings keys and define no
		/// gestures.
		/// </summary>
		private static readonly RoutedUICommand
			unsetOnProperty =
				new RoutedUICommand(
					MainStrings.A6vJ2rEcetitle,
					"UnsetOnProperty",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand UnsetOnProperty => unsetOnProperty;

		private static readonly RoutedUICommand
			setPropertyToDefaultValue =
				new RoutedUICommand(
					MainStrings.FZuewS4Dtitle,
					"SetPropertyToDefaultValue",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand SetPropertyToDefaultValue => setPropertyToDefaultValue;

		private static readonly RoutedUICommand
			forceEmptyValue =
				new RoutedUICommand(
					MainStrings.ary2vpJFtitle,
					"ForceEmptyValue",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand ForceEmptyValue => forceEmptyValue;

		private static readonly RoutedUICommand
			populateDefaultValues =
				new RoutedUICommand(
					MainStrings.uD3Tv2p9title,
					"PopulateDefaultValues",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand PopulateDefaultValues => populateDefaultValues;


		private static readonly RoutedUICommand
			hostedSaveAndClose =
				new RoutedUICommand(
					MainStrings.uD3Tv2p9title,
					"HostedSaveAndClose",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand HostedSaveAndClose => hostedSaveAndClose;

		/// <summary>
		/// From here the texts are literal strings rather than resource lookups, so they show the
		/// same text under every UI culture.
		/// </summary>
		private static readonly RoutedUICommand
			checkRepositoryUpdates =
				new RoutedUICommand(
					"Check for Manifest Repository Updates",
					"CheckRepositoryUpdates",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand CheckRepositoryUpdates => checkRepositoryUpdates;

		private static readonly RoutedUICommand
			showRepositoryUpdates =
				new RoutedUICommand(
					"Show Manifest Repository Updates",
					"ShowRepositoryUpdates",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand ShowRepositoryUpdates => showRepositoryUpdates;

		private static readonly RoutedUICommand
			openDocumentation =
				new RoutedUICommand(
					"Open Documentation",
					"OpenDocumentation",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand OpenDocumentation => openDocumentation;

		/// <summary>
		/// Ctrl+D, the only plain Ctrl-plus-letter gesture in this class.
		/// </summary>
		private static readonly RoutedUICommand
			duplicate =
				new RoutedUICommand(
					"Duplicate",
					"Duplicate",
					typeof(GlobalCommands),
					new InputGestureCollection {
						new KeyGesture(
							Key.D,
							ModifierKeys.Control
						)
					}
				);

		public static RoutedUICommand Duplicate => duplicate;

		/// <summary>
		/// No shortcut, and the same holds for the configurator variant below.
		/// </summary>
		private static readonly RoutedUICommand
			discoverCydaTra =
				new RoutedUICommand(
					"Discover cydaTra",
					"DiscoverCydaTra",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand DiscoverCydaTra => discoverCydaTra;

		private static readonly RoutedUICommand
			discoverCydaTraConfigurator =
				new RoutedUICommand(
					"Discover cydaTra Configurator",
					"DiscoverCydaTraConfigurator",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand DiscoverCydaTraConfigurator => discoverCydaTraConfigurator;

		/// <summary>
		/// No shortcut is defined, so it can only be raised by elements or bindings that name the
		/// command.
		/// </summary>
		private static readonly RoutedUICommand
			openInfoPopover =
				new RoutedUICommand(
					"Open Info Popover",
					"OpenInfoPopover",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand OpenInfoPopover => openInfoPopover;

		/// <summary>
		/// A routed command carries no behaviour itself. The three Set Payload As commands differ
		/// only in text and name, and what each does is decided by the handlers bound to them.
		/// </summary>
		private static readonly RoutedUICommand
			setPayloadAsGeneral =
				new RoutedUICommand(
					"Set Payload as General",
					"SetPayloadAsGeneral",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand SetPayloadAsGeneral => setPayloadAsGeneral;

		private static readonly RoutedUICommand
			setPayloadAsManagedClientForced =
				new RoutedUICommand(
					"Set Payload as Managed Client Forced",
					"SetPayloadAsManagedClientForced",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand SetPayloadAsManagedClientForced => setPayloadAsManagedClientForced;

		private static readonly RoutedUICommand
			setPayloadAsManagedClientSetOnce =
				new RoutedUICommand(
					"Set Payload as Managed Client Set-Once",
					"SetPayloadAsManagedClientSetOnce",
					typeof(GlobalCommands)
				);

		public static RoutedUICommand SetPayloadAsManagedClientSetOnce => setPayloadAsManagedClientSetOnce;
	}

}
