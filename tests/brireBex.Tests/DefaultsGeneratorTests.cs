/*
 * Builds a property list from four typed values and checks that the generated shell script writes
 * each one with a matching defaults type flag.
 */
using System.Collections.Generic;
using Claunia.PropertyList;
using Xunit;

namespace brireBex.Tests
{
    public class DefaultsGeneratorTests
    {
        [Fact]
        public void ScriptWritesEachPreferenceWithItsType()
        {
            var plist = NSObject.Wrap(new Dictionary<string, object>
            {
                { "LoginwindowText", "Don't share" },
                { "SHOWFULLNAME", true },
                { "RetriesUntilHint", 3L },
                { "HiddenUsersList", new List<object> { "admin", "guest" } },
            }).ToXmlPropertyList();

            var script = NORSANEX.DefaultsGenerator.DefaultsGenerator.Generate("com.apple.loginwindow", plist);

            Assert.StartsWith("#!/bin/sh\n", script);
            // A single quote inside a value closes the quoting, adds an escaped quote, and reopens
            // it, so the shell reads Don't as one word.
            Assert.Contains("defaults write 'com.apple.loginwindow' 'LoginwindowText' -string 'Don'\\''t share'\n", script);
            Assert.Contains("defaults write 'com.apple.loginwindow' 'SHOWFULLNAME' -bool true\n", script);
            // A long becomes -integer and a bool becomes -bool, while an array has no flag and is
            // passed as a quoted XML fragment.
            Assert.Contains("defaults write 'com.apple.loginwindow' 'RetriesUntilHint' -integer 3\n", script);
            Assert.Contains("defaults write 'com.apple.loginwindow' 'HiddenUsersList' '<array>\n\t<string>admin</string>\n\t<string>guest</string>\n</array>'\n", script);
        }
    }
}
