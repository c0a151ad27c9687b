/*
 * Each test builds an AttributedString from plain text and attributed parts, then checks its run
 * list in order through Describe. The static code and mark sets are shared by the tests and only
 * ever read, never changed.
 */
using System.Collections.Generic;
using System.Linq;
using NORSANEX.AttributedString;
using Xunit;
using Attribute = NORSANEX.AttributedString.Attribute;

namespace brireBex.Tests
{
    public class AttributedStringTests
    {
        private static readonly Dictionary<Attribute, object> code = new Dictionary<Attribute, object> { { Attribute.TextStyle, Attribute.TextStyles.Code } };
        private static readonly Dictionary<Attribute, object> mark = new Dictionary<Attribute, object> { { Attribute.BackgroundColor, "highlight" } };

        private static string[] Describe(AttributedString attributedString)
        {
            // Only the presence of each key is reported, not its value, so "d=code+mark" means a
            // run holds both a TextStyle and a BackgroundColor key.
            return attributedString.Runs.Select(run => run.Text
                + (run.Attributes.ContainsKey(Attribute.TextStyle) ? "=code" : "")
                + (run.Attributes.ContainsKey(Attribute.BackgroundColor) ? "+mark" : "")).ToArray();
        }

        // The info panel's "name (value)": only the appended value is code, the plain text stays plain.
        [Fact]
        public void AppendingKeepsEachPartsAttributes()
        {
            var line = new AttributedString("Pretty");
            line.Append(" (");
            line.Append(new AttributedString("1", code));
            line.Append(")");
            Assert.Equal(new[] { "Pretty", " (", "1=code", ")" }, Describe(line));
        }

        // Search highlighting: a range splits the runs at its ends and adds to the attributes already there.
        [Fact]
        public void AddAttributesSplitsRunsAndMergesOverTheRange()
        {
            var title = new AttributedString("abc");
            title.Append(new AttributedString("def", code));
            // Start 2 with length 2 covers "c" and "d", so "abc" splits into "ab" and "c", and
            // "def" into "d" and "ef"; the next call then splits "ef" at index 5.
            title.AddAttributes(mark, 2, 2);
            title.AddAttributes(mark, 5, 1);
            Assert.Equal(new[] { "ab", "c+mark", "d=code+mark", "e=code", "f=code+mark" }, Describe(title));
        }

        // The info panel's allowed-values line: items keep their attributes, the connectors are plain.
        [Fact]
        public void OxfordCommaJoinOfOneTwoAndThreeItems()
        {
            // Any run with attributes is shown as "=code", and "|" marks run boundaries, so plain
            // connectors show as separate runs.
            string Join(params string[] items) => string.Join("|", items.Select(item => new AttributedString(item, code)).ToList()
                .OxfordCommaJoin(brireBex.Properties.MainStrings.And_OxfordCommaTermSeries_label).Runs
                .Select(run => run.Text + (run.Attributes.Count > 0 ? "=code" : "")));
            Assert.Equal("a=code", Join("a"));
            Assert.Equal("a=code| and |b=code", Join("a", "b"));
            Assert.Equal("a=code|, |b=code|, and |c=code", Join("a", "b", "c"));
        }
    }
}
