/*
 * Groups one or more domain descriptions under one section and keeps the payload view models that
 * belong to it. Each added domain overwrites most of the section's display fields, while the
 * file-based flag, documentation links and supported OS data build up across domains. The first
 * payload added to a standard section creates a section view controller, and the controller is
 * cleared once it has no payload controllers left. Because the controller property has a change
 * callback, setting or clearing it recomputes the group row, which moves the section between the
 * configured and available groups. Validation and field display settings are cached here and
 * pushed into whichever controller exists or is created later.
 */
using DevKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using NORSANEX.Manifests;
using brireBex.Helpers;
using brireBex.Prototype;
using ViewKit;
using brireBex.Properties;
using brireBex.View_Controllers;
using brireBex.View_Models;

namespace brireBex.Sections
{
    /// <summary>
    /// Includes a number of domains, which can either be a flat list of specific domains, or a list of domain patterns
    ///         Payloads of those domains are managed via the Section
    /// </summary>
    public class Section : DependencyObject
    {
        /// <summary>
        /// The change callback runs on every set of SectionViewController, including clearing it to
        /// null, so the group row always follows the controller's configured state.
        /// </summary>
        public static DependencyProperty SectionViewControllerProperty = DependencyProperty.Register("SectionViewController", typeof(SectionViewController), typeof(Section), new PropertyMetadata(OnSectionViewControllerChanged));
        /// <summary>
        /// Written only by the constructor and by the controller change callback; it has no
        /// callback of its own.
        /// </summary>
        public static DependencyProperty SectionGroupRowProperty = DependencyProperty.Register("SectionGroupRow", typeof(SectionGroupRow), typeof(Section));
        
        /// <summary>
        /// Cached so that a controller created later in PayloadAdded receives the same settings.
        /// </summary>
        Settings_Objects.ValidationSettings validationSettings;
        /// <summary>
        /// Stored by FieldDisplaySettingsChanged and replayed onto controllers in PayloadAdded,
        /// because no controller may exist when the settings change.
        /// </summary>
        Settings_Objects.FieldDisplaySettings fieldDisplaySettings;
        
        /// <summary>
        /// These labels are read once from the resource strings and are used only by
        /// SupervisionRequiredString.
        /// </summary>
        private static string SupervisionRequiredLabel = MainStrings.SupervisionRequired_Payload_Label;
        private static string OnLabel = MainStrings.SupervisionRequiredOn_Payload_Label;
        private static string MixedSupervisionRequirements = MainStrings.MixedSupervisionRequirements_Payload_Label;

        

        /// <summary>
        /// SectionKind derives the kind from the first domain; unfamiliar sections cannot add
        /// payloads and never get a controller from PayloadAdded.
        /// </summary>
        public enum Kinds { standard, unfamiliar }

        /// <summary>
        /// The validation settings restrict the validation of the fields. E.g.the payload will not get validated for invalid inputs in status bar if these "setting" restrict valdiation for that section/setting.
        /// </summary>
        public Settings_Objects.ValidationSettings ValidationSettings
        {
            get 
            { 
                return validationSettings; 
            }
            // An existing controller is updated at once; if none exists yet, PayloadAdded applies
            // the stored value when it creates one.
            set
            {
                validationSettings = value;
                var sectionViewController = SectionViewController;
                if (sectionViewController != null)
                {
                    sectionViewController.ValidationSettings = value; // updates the messages of UniformTextBox
                }
            }
        }
        /// <summary>
        /// Set by AddDomain only for the general configuration domain; it makes CanRemovePayload
        /// return false.
        /// </summary>
        public bool Required { get; private set; } = false;
        public bool SinglePayload { get; private set; } = false;
        public System.Windows.Media.ImageSource Icon { get; private set; }
        public bool IconIsTemplate { get; private set; } = false;
        /// <summary>
        /// Combined with OR in AddDomain, so once any added domain is file based the section stays
        /// file based.
        /// </summary>
        public bool FileBasedPayload { get; private set; } = false;
        /// <summary>
        /// Stays null until a domain with a documentation URI is added.
        /// </summary>
        public HashSet<Uri> DocumentationUris { get; private set; }
        
        public SupportedOSes SupportedOSes { get; private set; }
        public SectionViewController SectionViewController
        {
            get { return (SectionViewController)GetValue(SectionViewControllerProperty); }
            set { this.SetValue(SectionViewControllerProperty, value); } 
        }

        public SectionGroupRow SectionGroupRow // used to reduce reflection property call counts
        {
            get { return (SectionGroupRow)GetValue(SectionGroupRowProperty); }
            set { this.SetValue(SectionGroupRowProperty, value); }
        }

        /// <summary>
        /// The checks run in order: unfamiliar, then configured, then category. With a null
        /// controller the ?. yields null, and null &gt; 0 is false, so that case falls through to
        /// the category. Example: a System domain without a controller maps to
        /// AvailableSystemGroup; once its controller reports one configured payload, it maps to
        /// ConfiguredGroup. Root always maps to the configured group.
        /// </summary>
        public SectionGroupRow GetSectionGroupRow()
        {
            if (SectionKind == Kinds.unfamiliar) // unfamiliar
            {
                return SectionGroupRow.ConfiguredGroup;
            }
            else if (SectionViewController?.PayloadsConfigured > 0) // configured
            {
                return SectionGroupRow.ConfiguredGroup;
            }


            switch(DomainCategory) // else available
            {
                case PFMDomain.Category.Root: return SectionGroupRow.ConfiguredGroup;
                case PFMDomain.Category.System: return SectionGroupRow.AvailableSystemGroup;
                case PFMDomain.Category.Application: return SectionGroupRow.AvailableApplicationGroup;
                case PFMDomain.Category.User: return SectionGroupRow.AvailableUserGroup;
                default: return SectionGroupRow.AvailableUserGroup;
            }
        }

        /// <summary>
        /// The key is context digit, category digit, three-digit priority, then title. Example: one
        /// payload, System category, priority 5, title "Mail" gives "0" + "1" + "005" + "Mail" =
        /// "01005Mail". Priorities above 999 are capped at 999.
        /// </summary>
        public string SortingString
        {
            get
            {
                var catPriority = "";
                switch(DomainCategory)
                {
                    case PFMDomain.Category.Root: catPriority = "0"; break;
                    case PFMDomain.Category.System: catPriority = "1"; break;
                    case PFMDomain.Category.Application: catPriority = "2"; break;
                    case PFMDomain.Category.User: catPriority = "3"; break;
                    default: catPriority = "9"; break;
                }

                // This digit counts view models, not the controller's PayloadsConfigured value, so
                // it can differ from the group row.
                string contextPriority = PayloadViewModels.Count > 0 ? "0" : "1"; // the configured groups should be on top
                uint thenPriority = SortPriority < 0 ? 999 : Math.Min(999, SortPriority);
                return contextPriority + catPriority + thenPriority.ToString().PadLeft(3, '0') + Title;
            }
        }
        
        /// <summary>
        /// Keyed by DomainString, so adding a domain with the same string replaces the earlier
        /// entry.
        /// </summary>
        public Dictionary<string, PFMDomain> Domains { get; private set; } = new Dictionary<string, PFMDomain>();
        public uint SortPriority { get; private set; } = 999;
        public string Title { get; private set; } = "";
        public string DescriptionLine { get; private set; } = "";
        /// <summary>
        /// Public field, overwritten by each AddDomain call; the default is User.
        /// </summary>
        public PFMDomain.Category DomainCategory = PFMDomain.Category.User;

        /// <summary>
        /// The unfamiliar label takes precedence; otherwise the result is null when no domain
        /// supplied OS data.
        /// </summary>
        public string SupportedPlatformsString
        {
            get
            {
                if (SectionKind == Kinds.unfamiliar)
                {
                    return MainStrings.UnfamiliarDomain_Section_Label;
                }
                
                return SupportedOSes is null? null: SupportedOSesDisplay.SupportedPlatformsString(SupportedOSes.AllModels);
            }
        }

        /// <summary>
        /// Walks every model entry of every domain and returns the mixed label as soon as one model
        /// is seen both supervised and unsupervised. Example: domain A with iOS supervised and
        /// macOS not gives supervised {iOS} and supervisedNot {macOS}, so the result is the
        /// required label, the "on" label and the iOS display name. If domain B instead lists iOS
        /// as unsupervised, the result is the mixed label. It returns null when no model needs
        /// supervision.
        /// </summary>
        public string SupervisionRequiredString
        {
            get
            {
                var supervised = new HashSet<SupportedOSes.Models>();
                var supervisedNot = new HashSet<SupportedOSes.Models>();

                foreach(var domain in Domains.Values)
                {
                    // Domains without OS data are skipped and count for neither set.
                    var domainModelRequirements = domain.SupportedOSes?.AllSupportedOSes;
                    if (domainModelRequirements is null)
                    {
                        continue;
                    }

                    foreach (var modelRequirements in domainModelRequirements)
                    {
                        var model = modelRequirements.Key;
                        var requirements = modelRequirements.Value;
                        // Any value other than true counts as not supervised.
                        if (requirements.Supervised == true)
                        {
                            if (supervisedNot.Contains(model))
                            {
                                return MixedSupervisionRequirements;
                            }
                            else
                            {
                                supervised.Add(model);
                            }
                        }
                        else
                        {
                            if (supervised.Contains(model))
                            {
                                return MixedSupervisionRequirements;
                            }
                            else
                            {
                                supervisedNot.Add(model);
                            }
                        }
                    }
                }

                if (supervised.Count() == 0)
                {
                    return null;
                }


                // When every model seen needs supervision, no platform list is shown.
                if(supervisedNot.Count() == 0)
                {
                    return SupervisionRequiredLabel;
                }
                else
                {
                    // OfType<string> drops models whose display name is null before the list is
                    // joined.
                    var list = supervised.Select(
                            model =>
                            {
                                return SupportedOSesDisplay.DisplayName(model);
                            }
                        ).OfType<string>().ToList();

                    var onString = Utilities.GetOxfordCommaString(list, "and");
                    return $"{SupervisionRequiredLabel} {OnLabel} {onString}";
                }
            }
        }

        public string DomainsString
        {
            get
            {
                // Joins the dictionary keys in enumeration order with the helper, using "and"
                // before the last item.
                return Utilities.GetOxfordCommaString(Domains.Keys.ToList(), "and");
            }
        }

        /// <summary>
        /// Only the first domain in enumeration order decides the kind; an empty dictionary gives
        /// standard.
        /// </summary>
        public Kinds SectionKind
        {
            get
            {
                if (Domains.Values.FirstOrDefault()?.IsUnfamiliar == true)
                {
                    return Kinds.unfamiliar;
                }
                else
                {
                    return Kinds.standard;
                }
            }
        }
        public ObservableCollection<PayloadViewModel> PayloadViewModels { get; private set; } = new ObservableCollection<PayloadViewModel>();

        /// <summary>
        /// The group row is computed right after the first domain is added; the controller is still
        /// null, so only an unfamiliar domain or the category decides the row.
        /// </summary>
        public Section(PFMDomain domain)
        {
            AddDomain(domain);
            SectionGroupRow = GetSectionGroupRow();
        }

        /// <summary>
        /// A later domain overwrites Title, DescriptionLine, SortPriority, Required, SinglePayload
        /// and DomainCategory, while the file flag, URIs and OS data build up. The icon is replaced
        /// only when the new domain has one. The group row is not recomputed here; it changes only
        /// in the constructor and when the controller changes.
        /// </summary>
        public void AddDomain(PFMDomain addedDomain)
        {
            Domains[addedDomain.DomainString] = addedDomain;

            Title = addedDomain.Title;
            DescriptionLine = addedDomain.Descriptionline;
            SortPriority = addedDomain.SortPriority;
            Required = addedDomain.DomainString == GlobalConstants.GeneralConfigurationDomainString;
            SinglePayload = addedDomain.SinglePayload;
            FileBasedPayload = FileBasedPayload || addedDomain.FileBasedPayload;

            var icon = addedDomain.Icon;
            if (icon != null)
            {
                IconIsTemplate = addedDomain.IconIsTemplate;
                if (addedDomain.IconIsTemplate)
                {
                    // The image is marked as a template before it is exposed through Icon.
                    Image.SetIsTemplate(icon, true);
                }
                Icon = icon;
            }
            DomainCategory = addedDomain.DomainCategory;

            var documentationUri = addedDomain.DocumentationUri;
            if (documentationUri != null)
            {
                // Reusing the existing set keeps URIs from earlier domains, and the HashSet drops
                // duplicates.
                var uris = DocumentationUris ?? new HashSet<Uri>();
                uris.Add(documentationUri);
                DocumentationUris = uris;
            }

            var domainOSes = addedDomain.SupportedOSes;
            if (domainOSes != null)
            {
                // The first domain with OS data becomes the starting value, and later ones are
                // merged into it.
                SupportedOSes = SupportedOSes?.Merging(addedDomain.SupportedOSes) ?? domainOSes;
            }
        }

        /// <summary>
        /// Returns false when CanAddPayload is false, when a file-based section gets no URI, or
        /// when no domain accepts the file (after an error box). On the non-file path it returns
        /// true even if no payload was created.
        /// </summary>
        public bool AddNewPayload(Model.Profile profile, Uri filePayloadUri = null)
        {
            if(!CanAddPayload)
            {
                return false;
            }

            Model.Payload newPayload = null;
            if(FileBasedPayload)
            {
                Uri fileUri;
                if(filePayloadUri != null)
                {
                    fileUri = filePayloadUri;
                }
                else
                {
                    return false; // no file. Should not compare with some arbitrary file. The programming is wrong if this happens
                }
                
                // The size stays 0 when FileInfo throws, so an unreadable file is treated like an
                // empty one: it skips domain matching and ends in the error.
                var fileSize = 0L;

                try
                {
                    fileSize = new System.IO.FileInfo(fileUri.LocalPath).Length;
                }
                catch { }

                if(fileSize != 0)
                {
                    // The leading dot is removed, so "cert.cer" gives "cer", which must match an
                    // allowed extension string exactly.
                    var fileExtension = System.IO.Path.GetExtension(fileUri.LocalPath).TrimStart(new char[] { '.' });
                    // The first domain in enumeration order that matches the extension and, if it
                    // lists any, one of the data signatures receives the file.
                    foreach (var domainEntry in Domains)
                    {
                        var pfmDomain = domainEntry.Value;
                        if (pfmDomain.PayloadFileDataSubkeyPrototype?.AllowedFileExtensions?.Contains(fileExtension) == true)
                        {
                            if(pfmDomain.PayloadFileDataSubkeyPrototype?.AllowedDataSignatures is var allowedDataSignatures && allowedDataSignatures != null)
                            {
                                // If the signatures do not match, only this domain is skipped and
                                // the search moves to the next domain.
                                if(!Utilities.IsFileHavingAnySignature(fileUri, allowedDataSignatures))
                                {
                                    continue;
                                }
                                newPayload = profile.AddNewPayload(pfmDomain, fileUri);
                                break;
                            }
                            else
                            {
                                newPayload = profile.AddNewPayload(pfmDomain, fileUri);
                                break;
                            }
                        }
                    }
                }

                // Reached for an empty or unreadable file, an unmatched extension, or no matching
                // signature.
                if (newPayload == null)
                {
                    DevKit.Alert.Box.Error(MainStrings.FileIncompatible_Error_Info, MainStrings.FileIncompatible_Error_Title);
                    return false;
                }
            }
            else // normal parameter
            {
                // For a section with several domains, the first in enumeration order is used.
                var firstDomainPrototype = Domains.Values.FirstOrDefault(); // will not be nil here
                if (firstDomainPrototype != null)
                {
                    newPayload = profile.AddNewPayload(firstDomainPrototype);
                }
            }

            // The suffix number is Count - 1, read after profile.AddNewPayload returns. Example:
            // with three view models and the display name "Mail", it becomes "Mail(2)". Only
            // string values are changed.
            if (newPayload != null && PayloadViewModels.Count > 1)
            {
                var displayNameKey = newPayload.GetDisplayNameKey();
                if(displayNameKey != null)
                {
                    if (displayNameKey.Value is string userValue)
                    {
                        displayNameKey.Value =  userValue + "(" + (PayloadViewModels.Count - 1) + ")";
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Seeds PayloadViewModels directly through a collection initializer, bypassing
        /// PayloadAdded, so no controller is created for this section.
        /// </summary>
        public static Section GetSectionForUnfamiliarPayload(PayloadViewModel unfamiliarPayload)
        {
            return new Section(unfamiliarPayload.DomainPrototype) { PayloadViewModels = { unfamiliarPayload } };
        }

        /// <summary>
        /// An existing controller receives the payload, and the cached field display settings are
        /// applied again. Otherwise a standard section creates a controller, and an unfamiliar one
        /// only records the payload.
        /// </summary>
        public void PayloadAdded(PayloadViewModel payloadViewModel)
        {
            PayloadViewModels.Add(payloadViewModel);
            if (SectionViewController != null)
            {
                SectionViewController.AddPayload(payloadViewModel);
                if (fieldDisplaySettings is Settings_Objects.FieldDisplaySettings fds)
                {
                    SectionViewController.FieldDisplaySettingsChanged(fds);
                }
            }
            else
            {
                if (SectionKind != Kinds.unfamiliar)
                {
                    // The new controller starts with this payload and is given the cached settings
                    // before it is assigned.
                    var svc = new SectionViewController(this, payloadViewModel);
                    svc.ValidationSettings = ValidationSettings;
                    if (fieldDisplaySettings is Settings_Objects.FieldDisplaySettings fds )
                    {
                        svc.FieldDisplaySettingsChanged(fds);    
                    }

                    // This assignment is the last step; it fires the change callback, which
                    // recomputes the group row from the new controller.
                    SectionViewController = svc;
                }
            }
        }

        /// <summary>
        /// Each removed view model is dropped from the list, and the controller is told about the
        /// removal. When the controller has no payload controllers left, clearing it recomputes the
        /// group row back to an available group.
        /// </summary>
        public void PayloadsRemoved(List<PayloadViewModel> removedPayloadViewModels)
        {
            foreach (var payloadViewModel in removedPayloadViewModels)
            {
                PayloadViewModels.Remove(payloadViewModel);
            }

            if (SectionViewController is SectionViewController sectionViewController)
            {
                sectionViewController.PayloadViewModelsRemoved(removedPayloadViewModels);

                if (sectionViewController.PayloadControllers.Count == 0)
                {
                    SectionViewController = null;
                }
            }
        }

        /// <summary>
        /// Builds the union of the domains' allowed extensions in first-seen order, with duplicates
        /// removed by exact string comparison.
        /// </summary>
        public List<String> GetAllowedFileExtensions()
        {
            var allowedExtensions = new List<String>();
            foreach (var domainEntry in Domains)
            {
                var pfmDomain = domainEntry.Value;
                var domainAllowed = pfmDomain.PayloadFileDataSubkeyPrototype?.AllowedFileExtensions;
                if (domainAllowed != null)
                {
                    foreach (var domainExt in domainAllowed)
                    {
                        if (!allowedExtensions.Contains(domainExt))
                        {
                            allowedExtensions.Add(domainExt);
                        }
                    }
                }
            }
            return allowedExtensions;
        }



        /// <summary>
        /// Only standard sections can add payloads, and a single-payload section allows just one.
        /// </summary>
        public bool CanAddPayload
        {
            get
            {
                return SectionKind == Kinds.standard && (!SinglePayload || !(PayloadViewModels.Count > 0));
            }
        }
        
        /// <summary>
        /// The required general section can never remove payloads; any other section needs at least
        /// one.
        /// </summary>
        public bool CanRemovePayload
        {
            get
            {
                if (Required)
                {
                    return false;
                }
                return PayloadViewModels.Count > 0;
            }
        }


        /// <summary>
        /// Needs at least one payload and a section that is not unfamiliar.
        /// </summary>
        public bool CanPopulateDefaultValues
        {
            get
            {
                return PayloadViewModels.Count > 0 && SectionKind != Kinds.unfamiliar;
            }
        }
        public bool CanExportPayloadsAsPlist
        {
            get
            {
                // True if at least one payload view model can export as plist.
                return PayloadViewModels.Any(PayloadViewModel => PayloadViewModel.CanExportAsPlist);
            }
        }
        /// <summary>
        /// False for the Root category or when there are no payloads. Otherwise it needs a domain
        /// that is not interpreted and either lists iOS or has no OS data, since null counts as
        /// allowed. Unfamiliar sections also qualify.
        /// </summary>
        public bool CanExportPayloadsAsScript
        {
            get
            {
                if (DomainCategory == PFMDomain.Category.Root || PayloadViewModels.Count == 0)
                {
                    return false;
                }

                var domainAllowsMobileEditing = Domains.Values.FirstOrDefault(domain => !domain.IsInterpreted && (domain.SupportedOSes?.AllModels.Contains(SupportedOSes.Models.iOS) ?? true)) != null;
                
                return domainAllowsMobileEditing || SectionKind == Kinds.unfamiliar;
            }
        }

        /// <summary>
        /// Stored for controllers created later and forwarded to the current controller, if any.
        /// </summary>
        public void FieldDisplaySettingsChanged(Settings_Objects.FieldDisplaySettings newFieldDisplaySettings)
        {
            fieldDisplaySettings = newFieldDisplaySettings;
            SectionViewController?.FieldDisplaySettingsChanged(newFieldDisplaySettings);
        }

        /// <summary>
        /// A static callback for the dependency property; it recomputes the row from the newly set
        /// controller's configured payload count.
        /// </summary>
        public static void OnSectionViewControllerChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (o is Section section)
            {
                section.SectionGroupRow = section.GetSectionGroupRow();
            }
        }
    }
}
