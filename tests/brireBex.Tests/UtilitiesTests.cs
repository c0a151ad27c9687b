using System.Collections.Generic;
using Xunit;
using static brireBex.Utilities;

namespace brireBex.Tests
{
    public class UtilitiesTests
    {
        // The settings migration runs each step whose target is newer than the last launched
        // version, comparing segment by segment as numbers.
        [Fact]
        public void CompareVersionStringsOrdersTheWayTheSettingsMigrationNeeds()
        {
            Assert.Equal(ComparisonResult.OrderedAscending, CompareVersionStrings("1.1.4", "1.2"));
            Assert.Equal(ComparisonResult.OrderedAscending, CompareVersionStrings("1.1.4", "2.0"));
            Assert.Equal(ComparisonResult.OrderedDescending, CompareVersionStrings("2.0.3", "2.0"));
            Assert.Equal(ComparisonResult.OrderedAscending, CompareVersionStrings("2.0.3", "2.1"));
            Assert.Equal(ComparisonResult.OrderedDescending, CompareVersionStrings("2.10", "2.9"));
        }

        [Fact]
        public void CompareVersionStringsPadsMissingSegmentsAndReadsNonNumbersAsZero()
        {
            Assert.Equal(ComparisonResult.OrderedSame, CompareVersionStrings("2.1", "2.1.0.0"));
            Assert.Equal(ComparisonResult.OrderedSame, CompareVersionStrings("1.x", "1.0"));
            Assert.Equal(ComparisonResult.OrderedAscending, CompareVersionStrings("2.1", "2.1.0.1"));
        }

        // The connectors come from the embedded string resources.
        [Fact]
        public void OxfordCommaStringJoinsWithTheLocalizedConnector()
        {
            Assert.Equal("", GetOxfordCommaString(new List<string>()));
            Assert.Equal("macOS", GetOxfordCommaString(new List<string> { "macOS" }));
            Assert.Equal("macOS and iOS", GetOxfordCommaString(new List<string> { "macOS", "iOS" }));
            Assert.Equal("macOS, iOS, or tvOS", GetOxfordCommaString(new List<string> { "macOS", "iOS", "tvOS" }, "or"));
        }

        // New payload identifiers start with the factory prefix from the settings.
        [Fact]
        public void PayloadIdentifierGetsTheSettingsPrefix()
        {
            Assert.Equal("com.example.0F4C", PrependPayloadIdentifierPrefix("0F4C"));
        }

        // Keys without a title are shown under their name split into words; an acronym stays
        // whole before and after the next word.
        [Fact]
        public void KeyNameToTitleKeepsAcronymsWhole()
        {
            Assert.Equal("Display Name", PFMKeyNameToTitle("displayName"));
            Assert.Equal("Get URL Value", PFMKeyNameToTitle("getURLValue"));
            Assert.Equal("VPN Type", PFMKeyNameToTitle("VPNType"));
        }
    }
}
