using System;
using System.Collections.Immutable;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// One standardized manifest, describing the keys of one payload domain.
    /// </summary>
    public class Manifest
    {
        public enum Categories
        {
            Root,
            System,
            Application,
            User
        }

        public string Title { get; init; }
        public string Description { get; init; }
        public string Domain { get; init; }
        public ImmutableList<KeySchema> Subkeys { get; init; }

        /// <summary>
        /// Null when the manifest gives no platform data.
        /// </summary>
        public SupportedOSes SupportedOSes { get; init; }
        public bool? FileBasedPayload { get; init; }
        public string PayloadFileDataSubkeyName { get; init; }
        public string PayloadFileNameSubkeyName { get; init; }
        public uint? SortPriority { get; init; }
        public Uri DocumentationUri { get; init; }
        public string Note { get; init; }
        public bool? Interpreted { get; init; }
        public ImmutableArray<byte>? Icon { get; init; }
        public bool? IconIsTemplate { get; init; }
        public Categories? Category { get; init; }

        /// <summary>
        /// Display groups in display order.
        /// </summary>
        public ImmutableArray<Group>? Groups { get; init; }
    }
}
