using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// One "pfm_subkeys" entry of a standardized manifest. Values are in the types the plist
    /// reader gives: long, double, bool, string, byte[], DateTime, List&lt;object&gt; and
    /// Dictionary&lt;string, object&gt;.
    /// </summary>
    public class KeySchema
    {
        /// <summary>
        /// The names are the "pfm_type" strings.
        /// </summary>
        public enum DataTypes
        {
            boolean,
            integer,
            real,
            @string,
            data,
            date,
            array,
            dictionary
        }

        public string Name { get; init; }
        public string Title { get; init; }
        public string Description { get; init; }
        public DataTypes? DataType { get; init; }
        public object DefaultValue { get; init; }
        public ImmutableList<KeySchema> Subkeys { get; init; }
        public ImmutableArray<object>? RangeList { get; init; }
        public object RangeMin { get; init; }
        public object RangeMax { get; init; }
        public ImmutableDictionary<string, object> PrettyRangeList { get; init; }
        public long? RepetitionMin { get; init; }
        public long? RepetitionMax { get; init; }
        public string Format { get; init; }
        public Uri DocumentationUri { get; init; }
        public string Note { get; init; }
        public string ValuePlaceholder { get; init; }
        public IEnumerable<string> AllowedFileExtensions { get; init; }
        public IEnumerable<ImmutableArray<byte>> AllowedDataSignatures { get; init; }
        public string ControlType { get; init; }
        public bool? Ghost { get; init; }
        public bool? UserVisible { get; init; }
        public bool? UserEditable { get; init; }
        public long? IndentationLevel { get; init; }
        public long? SortingIndex { get; init; }
        public IEnumerable<object> Suggestions { get; init; }
        public string TypeAdapter { get; init; }
        public IEnumerable<string> PayloadReference { get; init; }
        public bool? WriteEmpty { get; init; }
        public IEnumerable<Conditional> Conditionals { get; init; }
        public bool? Required { get; init; }

        /// <summary>
        /// Resolved against the manifest and the parent keys: a key without platform data of its
        /// own has theirs.
        /// </summary>
        public SupportedOSes SupportedOSes { get; init; }
    }
}
