/*
 * Checks that JSON bytes become framework values: numbers are typed by size and form, arrays and
 * objects nest as lists and string-keyed dictionaries, nulls are dropped at every depth, and any
 * root that is not an object gives null.
 */
using System.Collections.Generic;
using System.Text;
using brireBex.Helpers;
using Xunit;

namespace brireBex.Tests
{
    public class JSONToFrameworkHelperTests
    {
        static Dictionary<string, object> Import(string json) => JSONToFrameworkHelper.DictionaryFromJSONData(Encoding.UTF8.GetBytes(json));

        [Fact]
        public void NumbersBecomeIntLongOrDouble()
        {
            // A whole number that fits in int becomes int and a larger one becomes long. Any
            // number written with a decimal point becomes double, even 2.0.
            var dictionary = Import("{\"small\": 5, \"negative\": -2147483648, \"big\": 3000000000, \"real\": 1.5, \"whole\": 2.0}");

            Assert.Equal(5, Assert.IsType<int>(dictionary["small"]));
            // int.MinValue is the lower edge and still stays int.
            Assert.Equal(int.MinValue, Assert.IsType<int>(dictionary["negative"]));
            Assert.Equal(3000000000L, Assert.IsType<long>(dictionary["big"]));
            Assert.Equal(1.5, Assert.IsType<double>(dictionary["real"]));
            Assert.Equal(2.0, Assert.IsType<double>(dictionary["whole"]));
        }

        [Fact]
        public void ArraysAndObjectsNestAndNullsAreDroppedAtEveryDepth()
        {
            var dictionary = Import("{\"gone\": null, \"list\": [1, null, {\"x\": null, \"y\": \"s\"}, [null, true]], \"object\": {\"n\": null, \"t\": false}}");

            Assert.False(dictionary.ContainsKey("gone"));
            var list = Assert.IsType<List<object>>(dictionary["list"]);
            // Dropping the null element shifts the later ones down, so the four-element array
            // becomes three and the object moves to index 1.
            Assert.Equal(3, list.Count);
            Assert.Equal(1, list[0]);
            Assert.Equal(new Dictionary<string, object> { ["y"] = "s" }, Assert.IsType<Dictionary<string, object>>(list[1]));
            Assert.Equal(new List<object> { true }, Assert.IsType<List<object>>(list[2]));
            Assert.Equal(new Dictionary<string, object> { ["t"] = false }, Assert.IsType<Dictionary<string, object>>(dictionary["object"]));
        }

        [Fact]
        public void RootThatIsNotAnObjectOrNotJSONGivesNull()
        {
            // A root array, a root string and truncated JSON all give null, so callers need only
            // one failure check.
            Assert.Null(Import("[1, 2]"));
            Assert.Null(Import("\"text\""));
            Assert.Null(Import("{\"a\": "));
        }
    }
}
