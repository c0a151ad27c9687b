using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// Platform availability of a domain or key: one SupportedOS entry per model it names.
    /// </summary>
    public class SupportedOSes : IEquatable<SupportedOSes>
    {
        /// <summary>
        /// The order is the display order of validation messages and availability columns.
        /// </summary>
        public enum Models
        {
            iOS,
            macOS,
            tvOS,
            visionOS,
            watchOS
        }

        public enum SupervisionRequirements
        {
            allowed,
            required,
            requiredOnSomeModels,
            Default = allowed
        }

        private readonly ImmutableSortedDictionary<Models, SupportedOS> supportedOSes;

        public SupportedOSes(IEnumerable<KeyValuePair<Models, SupportedOS>> supportedOSes)
        {
            this.supportedOSes = supportedOSes.ToImmutableSortedDictionary();
        }

        /// <summary>
        /// Every entry, in model order, including entries marked "n/a".
        /// </summary>
        public IEnumerable<KeyValuePair<Models, SupportedOS>> AllSupportedOSes => supportedOSes;

        public HashSet<Models> AllModels => new HashSet<Models>(supportedOSes.Keys.Where(Supports));

        public SupportedOS this[Models model] => supportedOSes.TryGetValue(model, out var supportedOS) ? supportedOS : null;

        public bool Supports(Models model) => this[model] is SupportedOS supportedOS && supportedOS.Introduced != "n/a";

        /// <summary>
        /// True when the model's introduction is a version later than the given one, so the item
        /// is not yet available there. An empty version counts as 0, the earliest.
        /// </summary>
        public bool IntroducedOn(Models model, string version) => IsVersion(this[model]?.Introduced) && brireBex.Utilities.CompareVersionStrings(this[model].Introduced, version ?? "") == brireBex.Utilities.ComparisonResult.OrderedDescending;

        /// <summary>
        /// True when the model's deprecation is a version at or before the given one.
        /// </summary>
        public bool DeprecatedOn(Models model, string version) => IsAtOrBefore(this[model]?.Deprecated, version);

        /// <summary>
        /// True when the model's removal is a version at or before the given one.
        /// </summary>
        public bool RemovedFrom(Models model, string version) => IsAtOrBefore(this[model]?.Removed, version);

        public SupervisionRequirements SupervisionRequirement
        {
            get
            {
                var supported = supportedOSes.Where(pair => Supports(pair.Key)).ToList();
                var supervisedCount = supported.Count(pair => pair.Value.Supervised == true);
                if (supervisedCount == 0) return SupervisionRequirements.allowed;
                return supervisedCount == supported.Count ? SupervisionRequirements.required : SupervisionRequirements.requiredOnSomeModels;
            }
        }

        public IEnumerable<Models> ModelsRequiringSupervision => supportedOSes.Where(pair => pair.Value.Supervised == true).Select(pair => pair.Key);

        /// <summary>
        /// The union of both: a model keeps this instance's entry when this supports it, otherwise
        /// the other's.
        /// </summary>
        public SupportedOSes Merging(SupportedOSes other)
        {
            var merged = new Dictionary<Models, SupportedOS>(other.supportedOSes);
            foreach (var pair in supportedOSes)
            {
                if (Supports(pair.Key) || !merged.ContainsKey(pair.Key))
                {
                    merged[pair.Key] = pair.Value;
                }
            }
            return new SupportedOSes(merged);
        }

        public bool Equals(SupportedOSes other) => other is not null && supportedOSes.Count == other.supportedOSes.Count && supportedOSes.All(pair => Equals(pair.Value, other[pair.Key]));

        public override bool Equals(object obj) => Equals(obj as SupportedOSes);

        public override int GetHashCode() => supportedOSes.Aggregate(0, (hash, pair) => hash ^ HashCode.Combine(pair.Key, pair.Value));

        private static bool IsVersion(string version) => version != null && version != "all" && version != "n/a";

        private static bool IsAtOrBefore(string itemVersion, string version) => IsVersion(itemVersion) && brireBex.Utilities.CompareVersionStrings(itemVersion, version ?? "") != brireBex.Utilities.ComparisonResult.OrderedDescending;

    }
}
