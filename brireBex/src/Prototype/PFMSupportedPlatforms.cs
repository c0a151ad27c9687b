/*
 * Holds fixed tables for the four platform models: each model maps to a lowercase name, back
 * again, and to a display name, plus the order used to present them. SortedModels orders a set by
 * DisplayOrder. SupportedPlatformsString joins the sorted display names through
 * Utilities.GetOxfordCommaString with and.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace brireBex.Prototype
{
    public class PFMSupportedPlatforms
    {
        //MARK: Constant Cross-Platform Language Support

        public enum Model
        {
            iOS,
            macOS,
            tvOS,
            watchOS
        }

        public enum LifeCycleStage
        {
            Introduction,
            Deprecation,
            Removal
        }

        public static readonly List<LifeCycleStage> LifeCyclesOrder = new List<LifeCycleStage>() { LifeCycleStage.Introduction, LifeCycleStage.Deprecation, LifeCycleStage.Removal };
        public static Dictionary<Model, string> PFMNames = new Dictionary<Model, string>()
        {
            { Model.macOS, "macos" },
            { Model.iOS, "ios" },
            { Model.tvOS, "tvos" },
            { Model.watchOS, "watchos" },
        };
        /// <summary>
        /// Mirrors PFMNames entry for entry; a model added to one table needs the matching entry in
        /// the other.
        /// </summary>
        public static Dictionary<string, Model> PFMNamesReversed = new Dictionary<string, Model>()
        {
            { "macos", Model.macOS },
            { "ios", Model.iOS },
            { "tvos", Model.tvOS },
            { "watchos", Model.watchOS },
        };
        public static Dictionary<Model, string> DisplayNames = new Dictionary<Model, string>()
        {
            { Model.macOS, "macOS" },
            { Model.iOS, "iOS" },
            { Model.tvOS, "tvOS" },
            { Model.watchOS, "watchOS" },
        };
        public static List<Model> DisplayOrder = new List<Model> { Model.iOS, Model.macOS, Model.tvOS, Model.watchOS };



        public static string SupportedPlatformsString(HashSet<Model> platforms)
        {
            return Utilities.GetOxfordCommaString(SortedModels(platforms).Select((model) => DisplayNames[model]).ToList(), "and");
        }
        public static List<Model> SortedModels(HashSet<Model> models)
        {
            // Models missing from DisplayOrder get int.MaxValue and sort last; for example,
            // {watchOS, iOS} becomes [iOS, watchOS] because their indexes are 3 and 0.
            return models.ToList().OrderBy(model => {
                int displayIndex = DisplayOrder.IndexOf(model);
                if (displayIndex >= 0) { return displayIndex; }

                return int.MaxValue;
            }).ToList();
        }
    }
}
