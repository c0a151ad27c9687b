/*
 * Checks the conversion of property-list values to JSON-ready ones and back. Byte arrays become
 * base64 strings and dates become UTC strings with whole seconds. Null entries are dropped and
 * unsupported keys or values throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using brireBex.Helpers;
using Xunit;

namespace brireBex.Tests
{
    public class JSONCompatibilityTests
    {
        [Fact]
        public void ExportWritesDataAsBase64AndDatesAsUTCSeconds()
        {
            // 16:07:09.5 at +02:00 is made a local DateTime, so the export has to convert local
            // time to UTC. It writes 14:07:09Z, without the half second.
            var local = new DateTimeOffset(2024, 3, 5, 16, 7, 9, 500, TimeSpan.FromHours(2)).LocalDateTime;
            var payload = new Dictionary<string, object>
            {
                ["Data"] = new byte[] { 0, 1, 2, 250 },
                ["Date"] = local,
                ["Items"] = new List<object> { new DateTime(2001, 2, 3, 4, 5, 6, DateTimeKind.Utc), 7L },
            };

            var json = Encoding.UTF8.GetString(JSONCompatibility.SerializeToPrettyPrintedData(JSONCompatibility.MakeCompatible(payload)));
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;

            // The bytes 0, 1, 2 and 250 encode to the base64 string checked here, and reading that
            // string back gives the same bytes.
            Assert.Equal("AAEC+g==", root.GetProperty("Data").GetString());
            Assert.Equal("2024-03-05T14:07:09Z", root.GetProperty("Date").GetString());
            Assert.Equal("2001-02-03T04:05:06Z", root.GetProperty("Items")[0].GetString());
            Assert.Equal(7, root.GetProperty("Items")[1].GetInt64());
        }

        [Fact]
        public void DataAndDatesReadBackFromTheirJSONForms()
        {
            Assert.Equal(new byte[] { 0, 1, 2, 250 }, JSONCompatibility.DataFromJSONCompatible("AAEC+g=="));
            Assert.Null(JSONCompatibility.DataFromJSONCompatible("not base64!"));
            // Text that is not base64 and input that is not a string both give null instead of
            // throwing.
            Assert.Null(JSONCompatibility.DataFromJSONCompatible(12));

            var date = JSONCompatibility.DateFromJSONCompatible("2024-03-05T14:07:09Z");
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Utc), date);
            // The parsed date is marked as UTC, so comparing it with local times converts it
            // correctly.
            Assert.Equal(DateTimeKind.Utc, date.Value.Kind);
            Assert.Null(JSONCompatibility.DateFromJSONCompatible("yesterday"));
        }

        [Fact]
        public void NullValuesAreLeftOutAndNonStringKeysAreRejected()
        {
            var compatible = (Dictionary<string, object>)JSONCompatibility.MakeCompatible(new Dictionary<string, object> { ["kept"] = "v", ["dropped"] = null });
            // A key whose value is null is left out entirely instead of being written as a JSON
            // null.
            Assert.Equal(new[] { "kept" }, compatible.Keys);

            // Dictionaries with non-string keys and types with no JSON form, such as Uri, throw
            // UnsupportedType.
            Assert.Throws<JSONCompatibility.JSONCompatibilityError.UnsupportedType>(() => JSONCompatibility.MakeCompatible(new Dictionary<int, object> { [1] = "v" }));
            Assert.Throws<JSONCompatibility.JSONCompatibilityError.UnsupportedType>(() => JSONCompatibility.MakeCompatible(new Uri("https://example.org")));
        }
    }
}
