using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Claunia.PropertyList;

namespace NORSANEX.DefaultsGenerator
{
    /// <summary>
    /// Turns a payload's preferences into a macOS shell script that writes them with defaults.
    /// </summary>
    public static class DefaultsGenerator
    {
        /// <summary>
        /// One "defaults write" line per top-level key of the XML plist dictionary, in key order;
        /// arrays and dictionaries are written as plist fragments.
        /// </summary>
        public static string Generate(string domain, string plistXml)
        {
            var preferences = (NSDictionary)PropertyListParser.Parse(Encoding.UTF8.GetBytes(plistXml));
            var script = new StringBuilder();
            script.Append("#!/bin/sh\n");
            script.Append($"# Writes the preferences below into the domain {domain}.\n\n");
            foreach (var pair in preferences)
            {
                script.Append($"defaults write {Quoted(domain)} {Quoted(pair.Key)} {Argument(pair.Value)}\n");
            }
            return script.ToString();
        }

        private static string Argument(NSObject value) => value switch
        {
            NSString text => "-string " + Quoted(text.Content),
            NSNumber number when number.isBoolean() => "-bool " + (number.ToBool() ? "true" : "false"),
            NSNumber number when number.isInteger() => "-integer " + number.ToLong().ToString(CultureInfo.InvariantCulture),
            NSNumber number => "-float " + number.ToDouble().ToString("R", CultureInfo.InvariantCulture),
            NSDate date => "-date " + Quoted(date.Date.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss +0000", CultureInfo.InvariantCulture)),
            NSData data => "-data " + Convert.ToHexString(data.Bytes).ToLowerInvariant(),
            _ => Quoted(Fragment(value))
        };

        /// <summary>
        /// The value's XML without the plist document around it.
        /// </summary>
        private static string Fragment(NSObject value)
        {
            var lines = value.ToXmlPropertyList().Replace("\r\n", "\n").Split('\n');
            var start = Array.FindIndex(lines, line => line.StartsWith("<plist")) + 1;
            var end = Array.FindLastIndex(lines, line => line.StartsWith("</plist>"));
            return string.Join("\n", lines.Skip(start).Take(end - start));
        }

        private static string Quoted(string text) => "'" + text.Replace("'", "'\\''") + "'";
    }
}
