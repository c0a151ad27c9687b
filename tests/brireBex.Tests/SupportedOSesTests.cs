/*
 * Checks how SupportedOSes compares version strings against a model's introduced, deprecated and
 * removed versions. It covers how the markers all and n/a and a missing entry are treated, how
 * supervision requirements are summarized, and how Merging combines two sets and compares them by
 * value. Make builds each instance from model and SupportedOS pairs.
 */
using System.Collections.Generic;
using NORSANEX.Manifests;
using Xunit;
using static NORSANEX.Manifests.SupportedOSes;

namespace brireBex.Tests
{
    public class SupportedOSesTests
    {
        /// <summary>
        /// When the same model appears twice, the later entry overwrites the earlier one.
        /// </summary>
        static SupportedOSes Make(params (Models model, SupportedOS supportedOS)[] entries)
        {
            var dictionary = new Dictionary<Models, SupportedOS>();
            foreach (var (model, supportedOS) in entries) dictionary[model] = supportedOS;
            return new SupportedOSes(dictionary);
        }

        /// <summary>
        /// Versions of differing length, 10.2, 14 and 16.1.2, exercise component-wise comparison.
        /// </summary>
        static readonly SupportedOSes Versioned = Make((Models.iOS, new SupportedOS { Introduced = "10.2", Deprecated = "14", Removed = "16.1.2" }));

        /// <summary>
        /// 10.1.9 is earlier, while 10.2 and 10.2.0 count as the same version, so a missing
        /// component compares as zero; the empty string also gives true.
        /// </summary>
        [Theory]
        [InlineData("10.1.9", true)]
        [InlineData("10.2", false)]
        [InlineData("10.2.0", false)]
        [InlineData("11", false)]
        [InlineData("", true)]
        public void IntroducedOnIsTrueBeforeTheIntroduction(string version, bool expected)
        {
            Assert.Equal(expected, Versioned.IntroducedOn(Models.iOS, version));
        }

        /// <summary>
        /// Each flag turns true at its own version: 14.0 equals 14 and so is already deprecated,
        /// and 16.1.1 is one step short of removal.
        /// </summary>
        [Theory]
        [InlineData("13.9", false, false)]
        [InlineData("14.0", true, false)]
        [InlineData("16.1.1", true, false)]
        [InlineData("16.1.2", true, true)]
        [InlineData("17", true, true)]
        public void DeprecatedOnAndRemovedFromAreTrueFromTheirVersionOn(string version, bool deprecated, bool removed)
        {
            Assert.Equal(deprecated, Versioned.DeprecatedOn(Models.iOS, version));
            Assert.Equal(removed, Versioned.RemovedFrom(Models.iOS, version));
        }

        // "all", "n/a", no entry and no version never count as a version.
        [Fact]
        public void NonVersionsNeverMatch()
        {
            // all marks support with no version number, while n/a marks no support.
            var oses = Make((Models.macOS, new SupportedOS { Introduced = "all" }), (Models.tvOS, new SupportedOS { Introduced = "n/a" }));

            Assert.False(oses.IntroducedOn(Models.macOS, "1.0"));
            Assert.False(oses.DeprecatedOn(Models.macOS, "99"));
            Assert.False(oses.IntroducedOn(Models.tvOS, "1.0"));
            // watchOS has no entry at all, so nothing matches for it.
            Assert.False(oses.RemovedFrom(Models.watchOS, "99"));
            Assert.True(oses.Supports(Models.macOS));
            Assert.False(oses.Supports(Models.tvOS));
            // The n/a model is left out of AllModels.
            Assert.Equal(new HashSet<Models> { Models.macOS }, oses.AllModels);
        }

        [Fact]
        public void SupervisionRequirementCountsSupportedModels()
        {
            var supervised = new SupportedOS { Introduced = "all", Supervised = true };
            var unsupervised = new SupportedOS { Introduced = "all" };

            // The tvOS entry is n/a and is not counted, so every supported model requires
            // supervision and the result is required.
            Assert.Equal(SupervisionRequirements.required, Make((Models.iOS, supervised), (Models.tvOS, supervised with { Introduced = "n/a" })).SupervisionRequirement);
            // A mix of supervised and unsupervised supported models gives requiredOnSomeModels,
            // and only iOS is listed as requiring supervision.
            Assert.Equal(SupervisionRequirements.requiredOnSomeModels, Make((Models.iOS, supervised), (Models.macOS, unsupervised)).SupervisionRequirement);
            Assert.Equal(SupervisionRequirements.allowed, Make((Models.macOS, unsupervised)).SupervisionRequirement);
            Assert.Equal(new[] { Models.iOS }, Make((Models.iOS, supervised), (Models.macOS, unsupervised)).ModelsRequiringSupervision);
        }

        // The union keeps this side's supported entries and fills in the other's; equality is by
        // value.
        [Fact]
        public void MergingUnitesModels()
        {
            var iOS = new SupportedOS { Introduced = "5.0" };
            var macOS = new SupportedOS { Introduced = "10.9" };
            // The first set has iOS 5.0 and macOS n/a; the second has iOS 7.0 and macOS 10.9.
            var first = Make((Models.iOS, iOS), (Models.macOS, macOS with { Introduced = "n/a" }));
            var second = Make((Models.iOS, iOS with { Introduced = "7.0" }), (Models.macOS, macOS));

            var merged = first.Merging(second);

            // iOS keeps this side's supported 5.0, and macOS, which is n/a here, takes the other
            // side's 10.9.
            Assert.Equal("5.0", merged[Models.iOS].Introduced);
            Assert.Equal("10.9", merged[Models.macOS].Introduced);
            // Equality ignores insertion order and compares SupportedOS values, so a newly built
            // equal record matches, and equal sets hash alike.
            Assert.Equal(Make((Models.macOS, macOS), (Models.iOS, new SupportedOS { Introduced = "5.0" })), merged);
            Assert.Equal(merged.GetHashCode(), Make((Models.macOS, macOS), (Models.iOS, iOS)).GetHashCode());
            Assert.NotEqual(first, merged);
        }
    }
}
