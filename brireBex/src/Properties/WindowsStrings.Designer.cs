namespace brireBex.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class WindowsStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WindowsStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("brireBex.Properties.WindowsStrings", typeof(WindowsStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string About_Command_Info {
            get {
                return ResourceManager.GetString("About_Command_Info", resourceCulture);
            }
        }
        
        public static string About_HelpMenuItem_Label {
            get {
                return ResourceManager.GetString("About_HelpMenuItem_Label", resourceCulture);
            }
        }
        
        public static string AddNewPayload_Command_Info {
            get {
                return ResourceManager.GetString("AddNewPayload_Command_Info", resourceCulture);
            }
        }
        
        public static string AddNewPayload_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("AddNewPayload_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Allowed_ComboBoxItem_Label {
            get {
                return ResourceManager.GetString("Allowed_ComboBoxItem_Label", resourceCulture);
            }
        }
        
        public static string AutomaticPayloadType_PayloadImport_Label {
            get {
                return ResourceManager.GetString("AutomaticPayloadType_PayloadImport_Label", resourceCulture);
            }
        }
        
        public static string AutomaticPayloadTypeDescription_PayloadImport_Label {
            get {
                return ResourceManager.GetString("AutomaticPayloadTypeDescription_PayloadImport_Label", resourceCulture);
            }
        }
        
        public static string CannotSaveWithIdentity_SigningError_Info {
            get {
                return ResourceManager.GetString("CannotSaveWithIdentity_SigningError_Info", resourceCulture);
            }
        }
        
        public static string CantCreateWindow_Error_Info {
            get {
                return ResourceManager.GetString("CantCreateWindow_Error_Info", resourceCulture);
            }
        }
        
        public static string CantLoadProfileManifests_Error_Info {
            get {
                return ResourceManager.GetString("CantLoadProfileManifests_Error_Info", resourceCulture);
            }
        }
        
        public static string CantOpenProfile_Error_Title {
            get {
                return ResourceManager.GetString("CantOpenProfile_Error_Title", resourceCulture);
            }
        }
        
        public static string CantOpenProfileNotFound_Error_Info {
            get {
                return ResourceManager.GetString("CantOpenProfileNotFound_Error_Info", resourceCulture);
            }
        }
        
        public static string CantOpenProfileUnknown_Error_Info {
            get {
                return ResourceManager.GetString("CantOpenProfileUnknown_Error_Info", resourceCulture);
            }
        }
        
        public static string CheckForManifestRepositoryUpdates_ToolsMenuItem_Label {
            get {
                return ResourceManager.GetString("CheckForManifestRepositoryUpdates_ToolsMenuItem_Label", resourceCulture);
            }
        }
        
        public static string CheckForUpdatesAutomatically_Preferences_Label {
            get {
                return ResourceManager.GetString("CheckForUpdatesAutomatically_Preferences_Label", resourceCulture);
            }
        }
        
        public static string Close_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("Close_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string ConfigurationProfile_FileDialogs_Label {
            get {
                return ResourceManager.GetString("ConfigurationProfile_FileDialogs_Label", resourceCulture);
            }
        }
        
        public static string ConfiguredOnly_Command_Info {
            get {
                return ResourceManager.GetString("ConfiguredOnly_Command_Info", resourceCulture);
            }
        }
        
        public static string ConfiguredOnly_ViewMenuItem_Label {
            get {
                return ResourceManager.GetString("ConfiguredOnly_ViewMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Copy_EditMenuItem_Label {
            get {
                return ResourceManager.GetString("Copy_EditMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Cut_EditMenuItem_Label {
            get {
                return ResourceManager.GetString("Cut_EditMenuItem_Label", resourceCulture);
            }
        }
        
        public static string DoNotSign_ComboBoxItem_Label {
            get {
                return ResourceManager.GetString("DoNotSign_ComboBoxItem_Label", resourceCulture);
            }
        }
        
        public static string Duplicate_EditMenuItem_Label {
            get {
                return ResourceManager.GetString("Duplicate_EditMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Edit_ToolbarItem_Label {
            get {
                return ResourceManager.GetString("Edit_ToolbarItem_Label", resourceCulture);
            }
        }
        
        public static string EditNextRow_Command_Info {
            get {
                return ResourceManager.GetString("EditNextRow_Command_Info", resourceCulture);
            }
        }
        
        public static string EnteredPayloadType_PayloadImport_Label {
            get {
                return ResourceManager.GetString("EnteredPayloadType_PayloadImport_Label", resourceCulture);
            }
        }
        
        public static string EnteredPayloadType_PayloadImport_Title {
            get {
                return ResourceManager.GetString("EnteredPayloadType_PayloadImport_Title", resourceCulture);
            }
        }
        
        public static string ErrorOpening_ShowProfileInExplorer_Info {
            get {
                return ResourceManager.GetString("ErrorOpening(ShowProfileInExplorer_Info", resourceCulture);
            }
        }
        
        public static string ErrorOpening_ShowProfileInExplorer_Title {
            get {
                return ResourceManager.GetString("ErrorOpening(ShowProfileInExplorer_Title", resourceCulture);
            }
        }
        
        public static string Export_FileSaving_Title {
            get {
                return ResourceManager.GetString("Export_FileSaving_Title", resourceCulture);
            }
        }
        
        public static string ExportAsPlist_Command_Info {
            get {
                return ResourceManager.GetString("ExportAsPlist_Command_Info", resourceCulture);
            }
        }
        
        public static string ExportAsPlist_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("ExportAsPlist_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string ExportAsJSON_Command_Info {
            get {
                return ResourceManager.GetString("ExportAsJSON_Command_Info", resourceCulture);
            }
        }
        
        public static string ExportAsJSON_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("ExportAsJSON_FileMenuItem_Label", resourceCulture);
            }
        }

        public static string ExportAsScript_Command_Info {
            get {
                return ResourceManager.GetString("ExportAsScript_Command_Info", resourceCulture);
            }
        }
        
        public static string ExportAsScript_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("ExportAsScript_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Failed_NewProfile_Info {
            get {
                return ResourceManager.GetString("Failed_NewProfile_Info", resourceCulture);
            }
        }
        
        public static string Failed_NewProfile_Title {
            get {
                return ResourceManager.GetString("Failed_NewProfile_Title", resourceCulture);
            }
        }
        
        public static string FailedLaunchingBrowser_Documentation_Info {
            get {
                return ResourceManager.GetString("FailedLaunchingBrowser_Documentation_Info", resourceCulture);
            }
        }
        
        public static string FailedLaunchingBrowser_Documentation_Title {
            get {
                return ResourceManager.GetString("FailedLaunchingBrowser_Documentation_Title", resourceCulture);
            }
        }
        
        public static string FailedLaunchingBrowser_CydaTraPromotion_Info {
            get {
                return ResourceManager.GetString("FailedLaunchingBrowser_CydaTraPromotion_Info", resourceCulture);
            }
        }
        
        public static string FailedLaunchingBrowser_CydaTraPromotion_Title {
            get {
                return ResourceManager.GetString("FailedLaunchingBrowser_CydaTraPromotion_Title", resourceCulture);
            }
        }
        
        public static string File_ToolbarItem_Label {
            get {
                return ResourceManager.GetString("File_ToolbarItem_Label", resourceCulture);
            }
        }
        
        public static string FileOverwrite_Message_Info {
            get {
                return ResourceManager.GetString("FileOverwrite_Message_Info", resourceCulture);
            }
        }
        
        public static string Files_FileDialogs_Label {
            get {
                return ResourceManager.GetString("Files_FileDialogs_Label", resourceCulture);
            }
        }
        
        public static string FilterIOS_Command_Info {
            get {
                return ResourceManager.GetString("FilterIOS_Command_Info", resourceCulture);
            }
        }
        
        public static string FilterIOS_ViewMenuItem_Label {
            get {
                return ResourceManager.GetString("FilterIOS_ViewMenuItem_Label", resourceCulture);
            }
        }
        
        public static string FilterMacOS_Command_Info {
            get {
                return ResourceManager.GetString("FilterMacOS_Command_Info", resourceCulture);
            }
        }
        
        public static string FilterMacOS_ViewMenuItem_Label {
            get {
                return ResourceManager.GetString("FilterMacOS_ViewMenuItem_Label", resourceCulture);
            }
        }
        
        public static string FilterTvOS_Command_Info {
            get {
                return ResourceManager.GetString("FilterTvOS_Command_Info", resourceCulture);
            }
        }
        
        public static string FilterTvOS_ViewMenuItem_Label {
            get {
                return ResourceManager.GetString("FilterTvOS_ViewMenuItem_Label", resourceCulture);
            }
        }
        
        public static string FilterVisionOS_Command_Info {
            get {
                return ResourceManager.GetString("FilterVisionOS_Command_Info", resourceCulture);
            }
        }
        
        public static string FilterVisionOS_ViewMenuItem_Label {
            get {
                return ResourceManager.GetString("FilterVisionOS_ViewMenuItem_Label", resourceCulture);
            }
        }
        
        public static string FilterWatchOS_Command_Info {
            get {
                return ResourceManager.GetString("FilterWatchOS_Command_Info", resourceCulture);
            }
        }
        
        public static string FilterWatchOS_ViewMenuItem_Label {
            get {
                return ResourceManager.GetString("FilterWatchOS_ViewMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Find_EditMenuItem_Label {
            get {
                return ResourceManager.GetString("Find_EditMenuItem_Label", resourceCulture);
            }
        }
        
        public static string ForceSetDefault_Preferences_Label {
            get {
                return ResourceManager.GetString("ForceSetDefault_Preferences_Label", resourceCulture);
            }
        }
        
        public static string Help_Button_Label {
            get {
                return ResourceManager.GetString("Help_Button_Label", resourceCulture);
            }
        }
        
        public static string Help_HelpMenuItem_Label {
            get {
                return ResourceManager.GetString("Help_HelpMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Help_ToolbarItem_Label {
            get {
                return ResourceManager.GetString("Help_ToolbarItem_Label", resourceCulture);
            }
        }
        
        public static string IdentityNotInstalled_SigningIdentityMenuItem_Label {
            get {
                return ResourceManager.GetString("IdentityNotInstalled_SigningIdentityMenuItem_Label", resourceCulture);
            }
        }
        
        public static string ImageFieldFailedLoadingImage_Error_Info {
            get {
                return ResourceManager.GetString("ImageFieldFailedLoadingImage_Error_Info", resourceCulture);
            }
        }
        
        public static string ImageFieldFailedLoadingImage_Error_Title {
            get {
                return ResourceManager.GetString("ImageFieldFailedLoadingImage_Error_Title", resourceCulture);
            }
        }
        
        public static string cydaTraNotDetected_Dialog_Info {
            get {
                return ResourceManager.GetString("cydaTraNotDetected_Dialog_Info", resourceCulture);
            }
        }
        
        public static string cydaTraNotDetected_Dialog_Title {
            get {
                return ResourceManager.GetString("cydaTraNotDetected_Dialog_Title", resourceCulture);
            }
        }
        
        public static string Import_FileOpening_Title {
            get {
                return ResourceManager.GetString("Import_FileOpening_Title", resourceCulture);
            }
        }
        
        public static string ImportFromPlist_Command_Info {
            get {
                return ResourceManager.GetString("ImportFromPlist_Command_Info", resourceCulture);
            }
        }
        
        public static string ImportFromPlist_PayloadMenuItem_Label {
            get {
                return ResourceManager.GetString("ImportFromPlist_PayloadMenuItem_Label", resourceCulture);
            }
        }
        
        public static string ImportFromProfile_Command_Info {
            get {
                return ResourceManager.GetString("ImportFromProfile_Command_Info", resourceCulture);
            }
        }
        
        public static string ImportFromProfile_PayloadMenuItem_Label {
            get {
                return ResourceManager.GetString("ImportFromProfile_PayloadMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Names_Command_Info {
            get {
                return ResourceManager.GetString("Names_Command_Info", resourceCulture);
            }
        }
        
        public static string New_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("New_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string NoIdentities_SigningIdentitiesPopUp_Label {
            get {
                return ResourceManager.GetString("NoIdentities_SigningIdentitiesPopUp_Label", resourceCulture);
            }
        }
        
        public static string NoticesRestored_Label {
            get {
                return ResourceManager.GetString("NoticesRestored_Label", resourceCulture);
            }
        }
        
        public static string NoValue_ComboBox_Label {
            get {
                return ResourceManager.GetString("NoValue_ComboBox_Label", resourceCulture);
            }
        }
        
        public static string Open_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("Open_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Paste_EditMenuItem_Label {
            get {
                return ResourceManager.GetString("Paste_EditMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Payload_ToolbarItem_Label {
            get {
                return ResourceManager.GetString("Payload_ToolbarItem_Label", resourceCulture);
            }
        }
        
        public static string Plist_FileDialogs_Label {
            get {
                return ResourceManager.GetString("Plist_FileDialogs_Label", resourceCulture);
            }
        }

        public static string JSON_FileDialogs_Label {
            get {
                return ResourceManager.GetString("JSON_FileDialogs_Label", resourceCulture);
            }
        }
        
        public static string PlistAndJSON_FileDialogs_Label {
            get {
                return ResourceManager.GetString("PlistAndJSON_FileDialogs_Label", resourceCulture);
            }
        }
        
        public static string PoweredByCydaTra_HostedPromo_Button {
            get {
                return ResourceManager.GetString("PoweredByCydaTra_HostedPromo_Button", resourceCulture);
            }
        }
        
        public static string Preferences_Command_Info {
            get {
                return ResourceManager.GetString("Preferences_Command_Info", resourceCulture);
            }
        }
        
        public static string Preferences_ToolsMenuItem_Label {
            get {
                return ResourceManager.GetString("Preferences_ToolsMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Preferences_Window_Title {
            get {
                return ResourceManager.GetString("Preferences_Window_Title", resourceCulture);
            }
        }
        
        public static string RemovePayload_Command_Info {
            get {
                return ResourceManager.GetString("RemovePayload_Command_Info", resourceCulture);
            }
        }
        
        public static string RemovePayload_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("RemovePayload_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string ResetAllIdentifiers_Command_Info {
            get {
                return ResourceManager.GetString("ResetAllIdentifiers_Command_Info", resourceCulture);
            }
        }
        
        public static string ResetAllIdentifiers_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("ResetAllIdentifiers_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string Save_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("Save_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string SaveAsEllipsis_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("SaveAsEllipsis_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string SaveToCydaTraLibraryEllipsis_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("SaveToCydaTraLibraryEllipsis_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string SaveAsSignedEllipsis_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("SaveAsSignedEllipsis_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string SavedToCydaTraLibraryCouldNotNameFile_Notice_Title {
            get {
                return ResourceManager.GetString("SavedToCydaTraLibraryCouldNotNameFile_Notice_Title", resourceCulture);
            }
        }
        
        public static string SaveFailedBadName_Error_Info {
            get {
                return ResourceManager.GetString("SaveFailedBadName_Error_Info", resourceCulture);
            }
        }
        
        public static string SaveFailedBadName_Error_Title {
            get {
                return ResourceManager.GetString("SaveFailedBadName_Error_Title", resourceCulture);
            }
        }
        
        public static string SaveFailedUnknown_Error_Info {
            get {
                return ResourceManager.GetString("SaveFailedUnknown_Error_Info", resourceCulture);
            }
        }
        
        public static string SaveFailedUnknown_Error_Title {
            get {
                return ResourceManager.GetString("SaveFailedUnknown_Error_Title", resourceCulture);
            }
        }
        
        public static string SaveFailedUnknownSigning_Error_Info {
            get {
                return ResourceManager.GetString("SaveFailedUnknownSigning_Error_Info", resourceCulture);
            }
        }
        
        public static string SelectAll_EditMenuItem_Label {
            get {
                return ResourceManager.GetString("SelectAll_EditMenuItem_Label", resourceCulture);
            }
        }
        
        public static string SelectedFileLoadFailure_Error_Info {
            get {
                return ResourceManager.GetString("SelectedFileLoadFailure_Error_Info", resourceCulture);
            }
        }
        
        public static string SelectedFileLoadFailure_Error_Title {
            get {
                return ResourceManager.GetString("SelectedFileLoadFailure_Error_Title", resourceCulture);
            }
        }
        
        public static string SelectedPayloadType_PayloadImport_Label {
            get {
                return ResourceManager.GetString("SelectedPayloadType_PayloadImport_Label", resourceCulture);
            }
        }
        
        public static string SelectedPayloadType_PayloadImport_Title {
            get {
                return ResourceManager.GetString("SelectedPayloadType_PayloadImport_Title", resourceCulture);
            }
        }
        
        public static string Show_MenuItem_Label {
            get {
                return ResourceManager.GetString("Show_MenuItem_Label", resourceCulture);
            }
        }
        
        public static string ShowBooleanDescriptions_MenuItem_Label {
            get {
                return ResourceManager.GetString("ShowBooleanDescriptions_MenuItem_Label", resourceCulture);
            }
        }
        
        public static string ShowInExplorer_FileMenuItem_Label {
            get {
                return ResourceManager.GetString("ShowInExplorer_FileMenuItem_Label", resourceCulture);
            }
        }
        
        public static string ShowInFileExplorer_Command_Info {
            get {
                return ResourceManager.GetString("ShowInFileExplorer_Command_Info", resourceCulture);
            }
        }
        
        public static string ShowOnlyWhenDifferentFromPayload_MenuItem_Label {
            get {
                return ResourceManager.GetString("ShowOnlyWhenDifferentFromPayload_MenuItem_Label", resourceCulture);
            }
        }
        
        public static string ShowPropertyNames_MenuItem_Label {
            get {
                return ResourceManager.GetString("ShowPropertyNames_MenuItem_Label", resourceCulture);
            }
        }
        
        public static string ShowPropertyPlatformTags_MenuItem_Label {
            get {
                return ResourceManager.GetString("ShowPropertyPlatformTags_MenuItem_Label", resourceCulture);
            }
        }
        
        public static string ShowRequirementTags_MenuItem_Label {
            get {
                return ResourceManager.GetString("ShowRequirementTags_MenuItem_Label", resourceCulture);
            }
        }
        
        public static string ShowSupervisionTags_MenuItem_Label {
            get {
                return ResourceManager.GetString("ShowSupervisionTags_MenuItem_Label", resourceCulture);
            }
        }
        
        public static string SigningIdentitySelection_CertificatesNotice_Info {
            get {
                return ResourceManager.GetString("SigningIdentitySelection_CertificatesNotice_Info", resourceCulture);
            }
        }
        
        public static string SigningIdentitySelection_Dialog_Info {
            get {
                return ResourceManager.GetString("SigningIdentitySelection_Dialog_Info", resourceCulture);
            }
        }
        
        public static string SigningIdentitySelection_Dialog_Title {
            get {
                return ResourceManager.GetString("SigningIdentitySelection_Dialog_Title", resourceCulture);
            }
        }
        
        public static string SignWith_ComboBox_Label {
            get {
                return ResourceManager.GetString("SignWith_ComboBox_Label", resourceCulture);
            }
        }
        
        public static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        public static string SuppressMessage_Checkbox_Label {
            get {
                return ResourceManager.GetString("SuppressMessage_Checkbox_Label", resourceCulture);
            }
        }
        
        public static string Toggle_Boolean_Descriptions_Command_Info {
            get {
                return ResourceManager.GetString("Toggle_Boolean_Descriptions_Command_Info", resourceCulture);
            }
        }
        
        public static string Tools_ToolbarItem_Label {
            get {
                return ResourceManager.GetString("Tools_ToolbarItem_Label", resourceCulture);
            }
        }
        
        public static string TooManyArguments_Error_Info {
            get {
                return ResourceManager.GetString("TooManyArguments_Error_Info", resourceCulture);
            }
        }
        
        public static string TooManyArguments_Error_Title {
            get {
                return ResourceManager.GetString("TooManyArguments_Error_Title", resourceCulture);
            }
        }
        
        public static string Undo_EditMenuItem_Label {
            get {
                return ResourceManager.GetString("Undo_EditMenuItem_Label", resourceCulture);
            }
        }
        
        public static string UnsavedChanges_Notice_Info {
            get {
                return ResourceManager.GetString("UnsavedChanges_Notice_Info", resourceCulture);
            }
        }
        
        public static string UnsavedChanges_Notice_Title {
            get {
                return ResourceManager.GetString("UnsavedChanges_Notice_Title", resourceCulture);
            }
        }
        
        public static string Untitled_FileSaving_Title {
            get {
                return ResourceManager.GetString("Untitled_FileSaving_Title", resourceCulture);
            }
        }
        
        public static string Updates_Command_Info {
            get {
                return ResourceManager.GetString("Updates_Command_Info", resourceCulture);
            }
        }
        
        public static string Updates_HelpMenuItem_Label {
            get {
                return ResourceManager.GetString("Updates_HelpMenuItem_Label", resourceCulture);
            }
        }
        
        public static string UpdatesCheckFailed_Window_Title {
            get {
                return ResourceManager.GetString("UpdatesCheckFailed_Window_Title", resourceCulture);
            }
        }
        
        public static string UpdatesCheckFailedOnStore_Error_Info {
            get {
                return ResourceManager.GetString("UpdatesCheckFailedOnStore_Error_Info", resourceCulture);
            }
        }
        
        public static string UserReplyCancel_Button_Label {
            get {
                return ResourceManager.GetString("UserReplyCancel_Button_Label", resourceCulture);
            }
        }
        
        public static string UserReplyDiscard_Button_Label {
            get {
                return ResourceManager.GetString("UserReplyDiscard_Button_Label", resourceCulture);
            }
        }
        
        public static string UserReplyOk_Button_Label {
            get {
                return ResourceManager.GetString("UserReplyOk_Button_Label", resourceCulture);
            }
        }
        
        public static string UserReplySave_Button_Label {
            get {
                return ResourceManager.GetString("UserReplySave_Button_Label", resourceCulture);
            }
        }
        
        public static string UserReplySelect_Button_Label {
            get {
                return ResourceManager.GetString("UserReplySelect_Button_Label", resourceCulture);
            }
        }
        
        public static string View_ToolbarItem_Label {
            get {
                return ResourceManager.GetString("View_ToolbarItem_Label", resourceCulture);
            }
        }
    }
}
