/*
 * Immutable snapshot of how fields are displayed: the user's choices about name, highlight,
 * platform and configured filters and tag toggles, plus the domain's supported OSes. Properties
 * have private setters and are set only by the constructors. Each of the two copy constructors
 * replaces one value and copies the platform set, so snapshots never share a set. Equals compares
 * every property.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace brireBex.Settings_Objects {
    public class FieldDisplaySettings : IEquatable<FieldDisplaySettings> {
        // Directly what the user has chosen regarding what to show
        public bool ShowFieldName { get; private set; }
        public string HighlightedTerm { get; private set; }
        /// <summary>
        /// Platforms to filter fields by; every public constructor sets this to a non-null set.
        /// </summary>
        public HashSet<NORSANEX.Manifests.SupportedOSes.Models> FilteredForPlatforms { get; private set; }
        public bool FilteredForConfigured { get; private set; }
        public bool ShowSupervisionTag { get; private set; }
        public bool ShowRequirementTag { get; private set; }
        public bool ShowPlatformTag { get; private set; }
        public bool ShowPlatformTagOnlyWhenDifferent { get; private set; }
        public bool ShowBooleanDescription { get; private set; }

        // Used in determining what to show, and how
        public NORSANEX.Manifests.SupportedOSes DomainSupportedOSes { get; private set; }

        /// <summary>
        /// Being private, it keeps outside code from building an instance whose
        /// FilteredForPlatforms is left null.
        /// </summary>
        private FieldDisplaySettings() { }

        public FieldDisplaySettings(bool showFieldName, string highlightedTerm, HashSet<NORSANEX.Manifests.SupportedOSes.Models> filteredForPlatforms, bool filteredForConfigured, bool ShowSupervisionTag, bool ShowRequirementTag, bool ShowPlatformTag, bool ShowPlatformTagOnlyWhenDifferent, bool ShowBooleanDescription, NORSANEX.Manifests.SupportedOSes domainSupportedOSes) {
            ShowFieldName = showFieldName;
            HighlightedTerm = highlightedTerm;
            // Null becomes an empty set, so Equals can call SetEquals without a null check; a set
            // that is passed in is copied, so later changes by the caller do not reach this
            // snapshot.
            if (filteredForPlatforms == null) {
                FilteredForPlatforms = new HashSet<NORSANEX.Manifests.SupportedOSes.Models>();
            }
            else {
                FilteredForPlatforms = new HashSet<NORSANEX.Manifests.SupportedOSes.Models>(filteredForPlatforms);
            }
            FilteredForConfigured = filteredForConfigured;
            // The parameters share the property names, so this. makes the assignment go to the
            // property rather than assign the parameter to itself.
            this.ShowSupervisionTag = ShowSupervisionTag;
            this.ShowRequirementTag = ShowRequirementTag;
            this.ShowPlatformTag = ShowPlatformTag;
            this.ShowPlatformTagOnlyWhenDifferent = ShowPlatformTagOnlyWhenDifferent;
            this.ShowBooleanDescription = ShowBooleanDescription;
            DomainSupportedOSes = domainSupportedOSes;
        }

        /// <summary>
        /// Copies settingsToClone, which must be non-null, and replaces only ShowFieldName.
        /// </summary>
        public FieldDisplaySettings(FieldDisplaySettings settingsToClone, bool newShowFieldName) {
            ShowFieldName = newShowFieldName;
            HighlightedTerm = settingsToClone.HighlightedTerm;
            FilteredForPlatforms = new HashSet<NORSANEX.Manifests.SupportedOSes.Models>(settingsToClone.FilteredForPlatforms);
            FilteredForConfigured = settingsToClone.FilteredForConfigured;
            ShowSupervisionTag = settingsToClone.ShowSupervisionTag;
            ShowRequirementTag = settingsToClone.ShowRequirementTag;
            ShowPlatformTag = settingsToClone.ShowPlatformTag;
            ShowPlatformTagOnlyWhenDifferent = settingsToClone.ShowPlatformTagOnlyWhenDifferent;
            ShowBooleanDescription = settingsToClone.ShowBooleanDescription;
            DomainSupportedOSes = settingsToClone.DomainSupportedOSes;
        }

        /// <summary>
        /// Same copy, but DomainSupportedOSes is replaced and ShowFieldName is kept.
        /// </summary>
        public FieldDisplaySettings(FieldDisplaySettings settingsToClone, NORSANEX.Manifests.SupportedOSes newSupportedOSes) {
            ShowFieldName = settingsToClone.ShowFieldName;
            HighlightedTerm = settingsToClone.HighlightedTerm;
            FilteredForPlatforms = new HashSet<NORSANEX.Manifests.SupportedOSes.Models>(settingsToClone.FilteredForPlatforms);
            FilteredForConfigured = settingsToClone.FilteredForConfigured;
            ShowSupervisionTag = settingsToClone.ShowSupervisionTag;
            ShowRequirementTag = settingsToClone.ShowRequirementTag;
            ShowPlatformTag = settingsToClone.ShowPlatformTag;
            ShowPlatformTagOnlyWhenDifferent = settingsToClone.ShowPlatformTagOnlyWhenDifferent;
            ShowBooleanDescription = settingsToClone.ShowBooleanDescription;
            DomainSupportedOSes = newSupportedOSes;
        }

        /// <summary>
        /// other and DomainSupportedOSes must be non-null, because both are dereferenced.
        /// HighlightedTerm uses ordinal string equality, and the platform sets compare by content,
        /// so {x, y} equals {y, x}.
        /// </summary>
        public bool Equals(FieldDisplaySettings other) {
            return (
                ShowFieldName == other.ShowFieldName
                && HighlightedTerm == other.HighlightedTerm
                && FilteredForPlatforms.SetEquals(other.FilteredForPlatforms)
                && FilteredForConfigured == other.FilteredForConfigured
                && ShowSupervisionTag == other.ShowSupervisionTag
                && ShowRequirementTag == other.ShowRequirementTag
                && ShowPlatformTag == other.ShowPlatformTag
                && ShowPlatformTagOnlyWhenDifferent == other.ShowPlatformTagOnlyWhenDifferent
                && ShowBooleanDescription == other.ShowBooleanDescription
                && DomainSupportedOSes.Equals(other.DomainSupportedOSes)
            );
        }
    }
}
