/*
 * Checks that the bundled manifest plists deserialize exactly as their XML reads, that defaults
 * and range items pass the editor's type check, and that unreadable or domain-less input yields
 * null. It also covers platform and conditional rules, target-condition type fits, integer
 * conversion and the domain template. The expected side comes from ReadXml, a separate walk of the
 * plist XML that gives each element the CLR type the deserializer must produce. AssertKeysMatch
 * and AssertSameValue then compare that tree with the parsed manifest key by key, recursing into
 * subkeys, lists and dictionaries. BundledFiles drives both theories, so every plist added to the
 * Manifests folder becomes a new case.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using brireBex.Prototype;
using Claunia.PropertyList;
using NORSANEX.Manifests;
using NORSANEX.Manifests.Serialization;
using Xunit;

namespace brireBex.Tests
{
    public class ManifestReadingTests
    {
        /// <summary>
        /// Folder of plists copied next to the test assembly; each theory rejoins the file name it
        /// gets from BundledFiles onto this path.
        /// </summary>
        static readonly string BundledDirectory = Path.Combine(AppContext.BaseDirectory, "Manifests");

        /// <summary>
        /// Each case carries only the file name, not the full path, so the displayed case name does
        /// not depend on the output folder.
        /// </summary>
        public static IEnumerable<object[]> BundledFiles() => Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Manifests"), "*.plist").Select(path => new object[] { Path.GetFileName(path) });

        // Each bundled manifest reads back as written: the plist XML is walked here on its own
        // and every key's name, title, type, default and range list compared, CLR types included.
        [Theory]
        [MemberData(nameof(BundledFiles))]
        public void BundledManifestReadsBackAsWritten(string fileName)
        {
            var path = Path.Combine(BundledDirectory, fileName);
            // Root is the plist element and its first child is the top-level dict; if that element
            // is not a dict, the cast throws and the case fails.
            var raw = (Dictionary<string, object>)ReadXml(XDocument.Load(path).Root.Elements().First());
            // The manifest is parsed a second time, by the code under test, so the two readings
            // can be compared.
            var manifest = PFMSerialization.DeserializeFromXMLPlistFile(path);

            Assert.NotNull(manifest);
            // Bundled files must be named after their domain: a file named com.example.plist must
            // declare the domain com.example.
            Assert.Equal(Path.GetFileNameWithoutExtension(fileName), manifest.Domain);
            // The indexer throws on a missing key, so every bundled manifest must carry a domain,
            // title, description and subkeys.
            Assert.Equal(raw["pfm_domain"], manifest.Domain);
            Assert.Equal(raw["pfm_title"], manifest.Title);
            Assert.Equal(raw["pfm_description"], manifest.Description);
            AssertKeysMatch((List<object>)raw["pfm_subkeys"], manifest.Subkeys);
        }

        /// <summary>
        /// Counts are asserted before zipping because Zip stops at the shorter sequence and would
        /// otherwise skip trailing keys without a failure.
        /// </summary>
        static void AssertKeysMatch(List<object> rawKeys, ImmutableList<KeySchema> keys)
        {
            Assert.Equal(rawKeys.Count, keys.Count);
            // The cast throws if any raw subkey entry is not a dict.
            foreach (var (rawKey, key) in rawKeys.Cast<Dictionary<string, object>>().Zip(keys))
            {
                // A missing name or title reads as null, so the parsed key must then have null
                // too.
                Assert.Equal(rawKey.GetValueOrDefault("pfm_name"), key.Name);
                Assert.Equal(rawKey.GetValueOrDefault("pfm_title"), key.Title);
                // The type is required, and the enum member's name must spell the plist type
                // string exactly; for example, integer must map to DataTypes.integer.
                Assert.Equal(rawKey["pfm_type"], key.DataType.ToString());
                // The comparison includes the runtime type, so an integer default must arrive
                // boxed as long, as ReadXml produces, and not as int.
                AssertSameValue(rawKey.GetValueOrDefault("pfm_default"), key.DefaultValue);
                // The parsed range list is turned into a list so AssertSameValue can take its list
                // branch; a missing list stays null.
                AssertSameValue(rawKey.GetValueOrDefault("pfm_range_list"), key.RangeList?.ToList());
                // The pretty range list is copied into a Dictionary so it can be compared entry by
                // entry with the raw dict.
                AssertSameValue(rawKey.GetValueOrDefault("pfm_cydatra_pretty_range_list"), key.PrettyRangeList?.ToDictionary(pair => pair.Key, pair => pair.Value));
                // Subkeys are compared only when the raw key has them; parsed subkeys under a raw
                // key without any go unchecked.
                if (rawKey.GetValueOrDefault("pfm_subkeys") is List<object> rawSubkeys)
                    AssertKeysMatch(rawSubkeys, key.Subkeys);
            }
        }

        /// <summary>
        /// Asserts equal runtime types first, so 1L against 1.0 fails even though the values are
        /// numerically equal; two nulls pass as equal types. Then lists are compared pairwise in
        /// order, dictionaries by key set and then per key, and anything else, including data
        /// bytes, by Assert.Equal.
        /// </summary>
        static void AssertSameValue(object expected, object actual)
        {
            Assert.Equal(expected?.GetType(), actual?.GetType());
            switch (expected)
            {
                case List<object> list:
                    var actualList = (List<object>)actual;
                    Assert.Equal(list.Count, actualList.Count);
                    foreach (var (item, actualItem) in list.Zip(actualList)) AssertSameValue(item, actualItem);
                    break;
                case Dictionary<string, object> dictionary:
                    var actualDictionary = (Dictionary<string, object>)actual;
                    // Keys are sorted so only the key sets are compared, not enumeration order;
                    // after this, the indexer on the next line cannot miss.
                    Assert.Equal(dictionary.Keys.OrderBy(k => k), actualDictionary.Keys.OrderBy(k => k));
                    foreach (var pair in dictionary) AssertSameValue(pair.Value, actualDictionary[pair.Key]);
                    break;
                default:
                    Assert.Equal(expected, actual);
                    break;
            }
        }

        // The CLR type each plist element must arrive as.
        static object ReadXml(XElement element) => element.Name.LocalName switch
        {
            "dict" => element.Elements("key").ToDictionary(key => key.Value, key => ReadXml((XElement)key.NextNode)),
            "array" => element.Elements().Select(ReadXml).ToList(),
            "string" => element.Value,
            "integer" => long.Parse(element.Value),
            "real" => double.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture),
            "true" => true,
            "false" => false,
            "data" => Convert.FromBase64String(element.Value),
            "date" => DateTime.Parse(element.Value).ToUniversalTime(),
            _ => throw new InvalidDataException(element.Name.LocalName)
        };

        // The editor accepts a key's default and range-list values only in the exact CLR types
        // of its data type; every bundled default and range item must pass that check.
        [Theory]
        [MemberData(nameof(BundledFiles))]
        public void BundledDefaultsMatchTheirKeyPrototypes(string fileName)
        {
            var manifest = PFMSerialization.DeserializeFromXMLPlistFile(Path.Combine(BundledDirectory, fileName));
            var prototypes = PFMKeyPrototype.CreateKeyPrototypesArray(manifest.Subkeys);

            Assert.Equal(manifest.Subkeys.Count, prototypes.Count);
            AssertValuesMatch(prototypes);
        }

        /// <summary>
        /// Walks the prototype tree and passes the key name as the assertion message, so a failure
        /// names the offending key.
        /// </summary>
        static void AssertValuesMatch(List<PFMKeyPrototype> prototypes)
        {
            foreach (var prototype in prototypes)
            {
                // Keys without a default are allowed and are skipped.
                if (prototype.DefaultValue != null)
                    Assert.True(PFMKeyPrototype.ValueMatchesPrototype(prototype.DefaultValue, prototype), prototype.Name);
                foreach (var item in prototype.RangeList ?? new List<object>())
                    Assert.True(PFMKeyPrototype.ValueMatchesPrototype(item, prototype), prototype.Name);
                AssertValuesMatch(prototype.Subkeys ?? new List<PFMKeyPrototype>());
            }
        }

        /// <summary>
        /// Three different failures, a truncated document, a well-formed plist without a domain and
        /// a path that does not exist, must all give null rather than throw.
        /// </summary>
        [Fact]
        public void FileThatIsNotAManifestGivesNull()
        {
            // The fresh temporary folder is removed recursively in the finally block, even when an
            // assertion fails.
            var directory = Directory.CreateTempSubdirectory();
            try
            {
                var malformed = Path.Combine(directory.FullName, "malformed.plist");
                // The document stops after the key: no value and no closing tags, so it is not
                // well-formed XML.
                File.WriteAllText(malformed, "<?xml version=\"1.0\"?><plist version=\"1.0\"><dict><key>pfm_domain</key>");
                var withoutDomain = Path.Combine(directory.FullName, "withoutDomain.plist");
                // Valid plist with a title and empty subkeys but no pfm_domain, so the null result
                // comes from the missing domain rather than from a parse error.
                File.WriteAllText(withoutDomain, new NSDictionary { { "pfm_title", new NSString("Title") }, { "pfm_subkeys", new NSArray() } }.ToXmlPropertyList());

                Assert.Null(PFMSerialization.DeserializeFromXMLPlistFile(malformed));
                Assert.Null(PFMSerialization.DeserializeFromXMLPlistFile(withoutDomain));
                // This file is never written.
                Assert.Null(PFMSerialization.DeserializeFromXMLPlistFile(Path.Combine(directory.FullName, "missing.plist")));
            }
            finally
            {
                directory.Delete(true);
            }
        }

        // A key without platform data has its manifest's; a key naming its own platforms keeps
        // only those, with its own versions over the manifest's.
        [Fact]
        public void KeyPlatformsResolveAgainstTheManifest()
        {
            // Depends on the bundled manifest's contents; Single throws unless exactly one key has
            // each name.
            var manifest = PFMSerialization.DeserializeFromXMLPlistFile(Path.Combine(BundledDirectory, "com.apple.wifi.managed.plist"));
            var ssid = manifest.Subkeys.Single(key => key.Name == "SSID_STR");
            var randomization = manifest.Subkeys.Single(key => key.Name == "DisableAssociationMACRandomization");

            // The SSID key has no platform data of its own, so it inherits the manifest's whole
            // set, including iOS 4.0 and tvOS all.
            Assert.Equal(manifest.SupportedOSes, ssid.SupportedOSes);
            Assert.Equal("4.0", ssid.SupportedOSes[SupportedOSes.Models.iOS].Introduced);
            Assert.Equal("all", ssid.SupportedOSes[SupportedOSes.Models.tvOS].Introduced);
            // This key lists only iOS and watchOS, so every other model, including macOS, drops
            // out even if the manifest lists it.
            Assert.Equal(new HashSet<SupportedOSes.Models> { SupportedOSes.Models.iOS, SupportedOSes.Models.watchOS }, randomization.SupportedOSes.AllModels);
            Assert.Equal("14.0", randomization.SupportedOSes[SupportedOSes.Models.iOS].Introduced);
            Assert.True(randomization.SupportedOSes[SupportedOSes.Models.iOS].Multiple);
            Assert.False(randomization.SupportedOSes.Supports(SupportedOSes.Models.macOS));
        }

        // Requirement and exclusion rules of a key become Conditionals with their target
        // conditions; a rule without a usable condition is dropped.
        [Fact]
        public void ConditionalsCarryTheirTargetConditions()
        {
            var manifest = PFMSerialization.DeserializeFromXMLPlistFile(Path.Combine(BundledDirectory, "com.apple.wifi.managed.plist"));
            // Each of these keys must carry exactly one conditional.
            var password = manifest.Subkeys.Single(key => key.Name == "Password").Conditionals.Single();
            var proxyServer = manifest.Subkeys.Single(key => key.Name == "ProxyServer").Conditionals.Single();
            var proxyPort = manifest.Subkeys.Single(key => key.Name == "ProxyServerPort").Conditionals.Single();

            Assert.Equal(Conditional.Kinds.ExclusionIfTrue, password.Kind);
            Assert.False(password.ExclusionDisables);
            // Password is excluded through a range list containing None and has no contains-any
            // test, and the exclusion does not disable the key.
            Assert.Equal(new object[] { "None" }, password.TargetConditions.Single().RangeList.Value);
            Assert.Null(password.TargetConditions.Single().ContainsAny);
            Assert.Equal(Conditional.Kinds.RequireIfTrue, proxyServer.Kind);
            // ProxyServer is required when its condition on the ProxyType key holds.
            Assert.Equal(new HashSet<string> { "ProxyType" }, proxyServer.AllTargetPaths());
            Assert.True(proxyPort.ExclusionDisables);
            // ProxyServerPort's exclusion uses a negated range list and disables the key.
            Assert.Equal(new object[] { "Manual" }, proxyPort.TargetConditions.Single().NotRangeList.Value);

            // Hand-built manifest whose single key has an exclusion rule with a target but no
            // test, which leaves no usable condition.
            var rules = new NSDictionary
            {
                { "pfm_domain", new NSString("com.example") },
                { "pfm_subkeys", new NSArray(new NSDictionary
                    {
                        { "pfm_name", new NSString("Key") }, { "pfm_type", new NSString("string") },
                        { "pfm_exclude", new NSArray(new NSDictionary { { "pfm_target_conditions", new NSArray(new NSDictionary { { "pfm_target", new NSString("Other") } }) } }) }
                    }) }
            };
            // With its only rule dropped, the key's Conditionals is null, not an empty list.
            Assert.Null(PFMSerialization.DeserializeFromDictionaryPlist(rules).Subkeys.Single().Conditionals);
        }

        // A condition's tests must fit the target's type: dictionaries take none, arrays no range
        // lists, booleans, numbers and dates no contains-any lists.
        [Fact]
        public void TargetConditionSupportsOnlyTestsFittingTheTargetType()
        {
            // Conditions are built from the raw dictionary shape the reader yields, so the integer
            // is written as long, 1L.
            var rangeCondition = TargetCondition.NewTargetConditionPrototype(new Dictionary<string, object> { { "pfm_target", "A" }, { "pfm_range_list", new List<object> { 1L } } });
            var containsCondition = TargetCondition.NewTargetConditionPrototype(new Dictionary<string, object> { { "pfm_target", "A" }, { "pfm_contains_any", new List<object> { "x" } } });

            // A range list fits scalar types such as integer but not arrays or dictionaries.
            Assert.True(rangeCondition.SupportsPreferenceType(KeySchema.DataTypes.integer));
            Assert.False(rangeCondition.SupportsPreferenceType(KeySchema.DataTypes.array));
            Assert.False(rangeCondition.SupportsPreferenceType(KeySchema.DataTypes.dictionary));
            // A contains-any list fits arrays but not dates.
            Assert.True(containsCondition.SupportsPreferenceType(KeySchema.DataTypes.array));
            Assert.False(containsCondition.SupportsPreferenceType(KeySchema.DataTypes.date));
            var presenceCondition = TargetCondition.NewTargetConditionPrototype(new Dictionary<string, object> { { "pfm_target", "A" }, { "pfm_present", true } });
            // A presence-only condition has no value test, so even a dictionary target fits.
            Assert.True(presenceCondition.SupportsPreferenceType(KeySchema.DataTypes.dictionary));
        }

        // Integers arrive boxed as long from manifests and as int from JSON; both compare by value.
        [Fact]
        public void TryGetInt64TakesIntegralValuesThatFit()
        {
            // A boxed int is widened to long.
            Assert.True(((object)7).TryGetInt64(out var fromInt));
            Assert.Equal(7L, fromInt);
            // An unsigned value is accepted only up to long.MaxValue; ulong.MaxValue does not fit.
            Assert.True(((object)(ulong)long.MaxValue).TryGetInt64(out _));
            Assert.False(((object)ulong.MaxValue).TryGetInt64(out _));
            // A double is rejected even when it holds a whole number, and so are strings and null.
            Assert.False(((object)7.0).TryGetInt64(out _));
            Assert.False(((object)"7").TryGetInt64(out _));
            Assert.False(((object)null).TryGetInt64(out _));
        }

        [Fact]
        public void DomainTemplateReadsAsAManifestOfTheCommonPayloadKeys()
        {
            // The template is read through the dictionary path, with no file, after a domain is
            // set on it.
            var template = ManifestBuilder.GetPFMTemplate();
            template["pfm_domain"] = new NSString("com.example.unknown");
            var manifest = PFMSerialization.DeserializeFromDictionaryPlist(template);

            // It holds the seven common payload keys, with PayloadVersion defaulting to 1 boxed as
            // long, and none of them shown to the user.
            Assert.Equal(7, manifest.Subkeys.Count);
            Assert.Equal(1L, manifest.Subkeys.Single(key => key.Name == "PayloadVersion").DefaultValue);
            Assert.All(manifest.Subkeys, key => Assert.False(key.UserVisible));
        }
    }
}
