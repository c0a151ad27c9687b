/*
 * Turns a set of OS models into display text. SupportedPlatformsString returns the single
 * localized all-OSes string when the set equals every enum value. Otherwise it orders the models
 * with SortedModels, maps each one to its name with DisplayName, drops null names, and joins the
 * rest with Utilities.GetOxfordCommaString using "and". SortedModels ranks each model by its
 * position in ModelDisplayOrder and puts unlisted models last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORSANEX.Manifests;
using brireBex.Properties;

namespace brireBex.Helpers
{
    /// <summary>
    /// Internal helper for generating nicely formatted OS platform names.
    /// </summary>
    internal static class SupportedOSesDisplay
    {
        public static List<SupportedOSes.Models> ModelDisplayOrder = new List<SupportedOSes.Models>
        {
            SupportedOSes.Models.iOS,
            SupportedOSes.Models.macOS,
            SupportedOSes.Models.tvOS,
            SupportedOSes.Models.visionOS,
            SupportedOSes.Models.watchOS
        };

        public static string SupportedPlatformsString(HashSet<SupportedOSes.Models> models)
        {
            var allModels = new HashSet<SupportedOSes.Models>(
                Enum.GetValues(typeof(SupportedOSes.Models)).OfType<SupportedOSes.Models>()
            );

            if (models.SetEquals(allModels))
            {
                return MainStrings.allOSes_SupportedPlatforms_info;
            }

            // OfType<string> discards models whose DisplayName is null, so they never appear in
            // the joined text.
            return Utilities.GetOxfordCommaString(SortedModels(models).Select(model => model.DisplayName()).OfType<string>().ToList(), "and");
        }

        public static List<SupportedOSes.Models> SortedModels(HashSet<SupportedOSes.Models> models)
        {
            return models.ToList().OrderBy(model =>
            {
                var index = ModelDisplayOrder.IndexOf(model);
                // For {watchOS, iOS, macOS} the keys are 4, 0 and 1, which gives iOS, macOS,
                // watchOS; a model missing from the list sorts after all of them.
                return index >= 0 ? index : int.MaxValue;
            }).ToList();
        }

        internal static string DisplayName(this SupportedOSes.Models model)
        {
            return model switch
            {
                SupportedOSes.Models.iOS => "iOS",
                SupportedOSes.Models.macOS => "macOS",
                SupportedOSes.Models.tvOS => "tvOS",
                SupportedOSes.Models.visionOS => "visionOS",
                SupportedOSes.Models.watchOS => "watchOS",
                _ => null
            };
        }
    }
}
