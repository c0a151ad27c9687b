/*
 * Builds a multi-select open-file dialog for plist and JSON files, with extra controls for how the
 * payload type is set: automatic, picked from a combo box of suggested domains, or typed into an
 * edit box. Choosing a radio button shows only the matching control, and selecting more than one
 * file forces the automatic choice and locks the radios. The caller shows Panel, then reads
 * FilePaths and PayoadType.
 */
using System;
using System.Linq;

using NORSANEX.ModernFileDialogs;
using NORSANEX.ModernFileDialogs.Controls;

using brireBex.Properties;


namespace brireBex.View_Controllers
{
    /// <summary>
    /// Owns the dialog and its custom controls; the radio index drives both what is shown and what
    /// PayoadType returns.
    /// </summary>
    class PayloadImportAccessoryViewController
    {

        FileDialogRadioButtonList payloadTypeRadios;
        FileDialogText automaticDescription;
        FileDialogComboBox domainsList;
        FileDialogEditBox manualTextField;
        FileDialogVisualGroup domainsListVisualGroup;
        FileDialogVisualGroup manualTextFieldVisualGroup;


        /// <summary>
        /// The dialog itself, created once in the constructor and exposed for the caller to show.
        /// </summary>
        public OpenFileDialog Panel { get; private set; }

        /// <summary>
        /// Maps the radio index to a result: 0 gives null, 1 gives the selected combo entry's text,
        /// and 2 or any other index gives the edit box text, which may be an empty string.
        /// </summary>
        public String PayoadType
        {
            get
            {
                switch (payloadTypeRadios.SelectedIndex)
                {
                    case 0:
                        return null;
                    case 1:
                        // With no list entry selected, the payload type is detected automatically.
                        return domainsList.SelectedItem != null ? domainsList.SelectedItem.Text : null;
                    case 2:
                    default:
                        return manualTextField.Text;
                }
            }
        }

        public string[] FilePaths
        {
            get
            {
                // Taken straight from the dialog, so it holds every selected path only after the
                // user confirms.
                return Panel.FileNames;
            }
        }

        public PayloadImportAccessoryViewController(string[] suggestableDomains)
        {
            Panel = new OpenFileDialog();
            Panel.Multiselect = true;
            Panel.DefaultExt = GlobalConstants.PlistFileExtension;
            // If the two extensions were "plist" and "json", the filter would read "Label
            // (*.plist;*.json)|*.plist;*.json", one entry showing both types.
            Panel.Filter = string.Format(WindowsStrings.PlistAndJSON_FileDialogs_Label + " (*.{0};*.{1})|*.{0};*.{1}",
                                         GlobalConstants.PlistFileExtension, GlobalConstants.JsonFileExtension);
            Panel.Title = WindowsStrings.Import_FileOpening_Title;
            Panel.OkButton.CustomLabel = MainStrings.Import_PlistImport_UserReply;

            FileDialogVisualGroup PayloadTypeRadiosGroup = new FileDialogVisualGroup(MainStrings.PayloadType_PayloadImportAccessoryView_Title);

            var domainTypesRadios = new[] { WindowsStrings.AutomaticPayloadType_PayloadImport_Label,
                                            WindowsStrings.SelectedPayloadType_PayloadImport_Label,
                                            WindowsStrings.EnteredPayloadType_PayloadImport_Label };
            payloadTypeRadios = new FileDialogRadioButtonList(domainTypesRadios);
            // Starts on automatic, which matches the combo box and edit box being hidden further
            // down.
            payloadTypeRadios.SelectedIndex = 0;

            // The handler reads the field controls, so all of them must be created before it can
            // run; they are assigned below in this constructor.
            payloadTypeRadios.ItemSelected += PayloadTypeRadios_ItemSelected;

            PayloadTypeRadiosGroup.Add(payloadTypeRadios);

            Panel.CustomControls.Add(PayloadTypeRadiosGroup);

            automaticDescription = new FileDialogText(WindowsStrings.AutomaticPayloadTypeDescription_PayloadImport_Label);
            Panel.CustomControls.Add(automaticDescription);

            domainsListVisualGroup = new FileDialogVisualGroup(WindowsStrings.SelectedPayloadType_PayloadImport_Title);
            domainsList = new FileDialogComboBox(suggestableDomains);
            // The combo box and its group are both hidden; selection handlers later toggle the two
            // together.
            domainsList.IsVisible = false;
            domainsListVisualGroup.Add(domainsList);
            domainsListVisualGroup.IsVisible = false;
            Panel.CustomControls.Add(domainsListVisualGroup);

            manualTextFieldVisualGroup = new FileDialogVisualGroup(WindowsStrings.EnteredPayloadType_PayloadImport_Title);
            // Starts empty, so choosing manual entry and typing nothing makes PayoadType an empty
            // string, not null.
            manualTextField = new FileDialogEditBox("");
            manualTextField.IsVisible = false;
            manualTextFieldVisualGroup.Add(manualTextField);
            manualTextFieldVisualGroup.IsVisible = false;
            Panel.CustomControls.Add(manualTextFieldVisualGroup);

            // Lets the file selection override the payload-type choice, as handled below.
            Panel.SelectionChanged += Panel_SelectionChanged;
        }

        void Panel_SelectionChanged(Object sender, EventArgs e)
        {
            // Ignores events from any sender that is not an OpenFileDialog.
            OpenFileDialog panel = sender as OpenFileDialog;
            if (panel == null) return;

            // With two or more files, this resets to automatic and sets the same visibility as
            // radio case 0 directly, then disables the radios so PayoadType stays null.
            if (panel.SelectedItems.Count() > 1)
            {
                payloadTypeRadios.SelectedIndex = 0;
                automaticDescription.IsVisible = true;
                domainsListVisualGroup.IsVisible = false;
                domainsList.IsVisible = false;
                manualTextFieldVisualGroup.IsVisible = false;
                manualTextField.IsVisible = false;
                payloadTypeRadios.IsEnabled = false;
            }
            else
            {
                // Back to one or no file: the radios work again, but the automatic choice made
                // above stays until the user changes it.
                payloadTypeRadios.IsEnabled = true;
            }
        }

        void PayloadTypeRadios_ItemSelected(Object sender, FileDialogItemEventArgs e)
        {
            FileDialogRadioButtonList radios = sender as FileDialogRadioButtonList;
            if (radios == null) return;

            // Each branch sets all five visibility flags, so the result never depends on which
            // controls were visible before.
            switch (radios.SelectedIndex)
            {
                // Automatic
                case 0:
                    automaticDescription.IsVisible = true;
                    domainsListVisualGroup.IsVisible = false;
                    domainsList.IsVisible = false;
                    manualTextFieldVisualGroup.IsVisible = false;
                    manualTextField.IsVisible = false;
                    break;

                // Domains list
                case 1:
                    automaticDescription.IsVisible = false;
                    domainsListVisualGroup.IsVisible = true;
                    domainsList.IsVisible = true;
                    manualTextFieldVisualGroup.IsVisible = false;
                    manualTextField.IsVisible = false;
                    break;

                // Text field
                case 2:
                // Any unexpected index is treated as manual entry, the same fallback PayoadType
                // uses.
                default:
                    automaticDescription.IsVisible = false;
                    domainsListVisualGroup.IsVisible = false;
                    domainsList.IsVisible = false;
                    manualTextFieldVisualGroup.IsVisible = true;
                    manualTextField.IsVisible = true;
                    break;
            }
        }
    }
}
