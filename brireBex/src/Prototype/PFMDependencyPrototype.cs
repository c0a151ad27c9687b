/*
 * Builds a dependency rule from a string-keyed dictionary, keeping a target name, whether it is a
 * requirement or an exclusion, and condition lists or a presence flag. NewDependencyPrototype is
 * the only public way to create one. It reads the target, lets the private constructor copy each
 * entry whose value has the expected type, and rejects the result if no condition was found.
 * Properties cannot be set from outside after creation.
 */
using System.Collections.Generic;

namespace brireBex.Prototype
{
    public class PFMDependencyPrototype
    {
        #region Types

        public enum Kinds
        {
            Requirement = 0,
            Exclusion = 1
        }

        public enum ConditionKinds
        {
            ContainsAny = 0,
            NotContainsAny = 1,
            RangeList = 2,
            NotRangeList = 3,
            Present = 4,
            Unknown = 5
        }

        public enum RequireStatuses
        {
            Always = 0,
            Push = 1
        }

        #endregion

        #region Properties

        public Kinds Kind { get; private set; }

        /// <summary>
        /// Taken as given by the caller, not read from the dictionary; null when none is passed.
        /// </summary>
        public RequireStatuses? RequireStatus { get; private set; }

        public List<object> ContainsAny { get; private set; }

        public List<object> NotContainsAny { get; private set; }

        public List<object> RangeList { get; private set; }

        public List<object> NotRangeList { get; private set; }

        /// <summary>
        /// Null means no presence condition was supplied, whereas false is a real condition that
        /// ConditionKind reports as Present.
        /// </summary>
        public bool? Present { get; private set; }

        public string Target { get; private set; }

        public bool ExclusionDisables { get; private set; }

        public ConditionKinds ConditionKind
        {
            get
            {
                // Only the first condition found is reported, checked in this order, so a
                // dictionary with both a range list and pfm_present true yields RangeList while
                // Present still holds its value.
                if (ContainsAny != null)
                    return ConditionKinds.ContainsAny;
                if (NotContainsAny != null)
                    return ConditionKinds.NotContainsAny;
                if (RangeList != null)
                    return ConditionKinds.RangeList;
                if (NotRangeList != null)
                    return ConditionKinds.NotRangeList;
                if (Present.HasValue)
                    return ConditionKinds.Present;
                return ConditionKinds.Unknown;
            }
        }

        #endregion

        #region Creation

        private PFMDependencyPrototype()
        {
        }

        private PFMDependencyPrototype(Kinds kind, Dictionary<string, object> dependencyDictionary, string target, RequireStatuses? requireStatus = null)
        {
            Kind = kind;
            Target = target;

            // Entries with a missing key or a value of another type are skipped without error, so
            // a condition given as a string[] leaves its property null.
            if (dependencyDictionary.TryGetValue("pfm_contains_any", out var containsAny) && containsAny is List<object>)
                ContainsAny = (List<object>)containsAny;

            if (dependencyDictionary.TryGetValue("pfm_n_contains_any", out var notContainsAny) && notContainsAny is List<object>)
                NotContainsAny = (List<object>)notContainsAny;

            if (dependencyDictionary.TryGetValue("pfm_range_list", out var rangeList) && rangeList is List<object>)
                RangeList = (List<object>)rangeList;

            if (dependencyDictionary.TryGetValue("pfm_n_range_list", out var notRangeList) && notRangeList is List<object>)
                NotRangeList = (List<object>)notRangeList;

            if (dependencyDictionary.TryGetValue("pfm_present", out var present) && present is bool)
                Present = (bool)present;

            // Read only for exclusions, so for a requirement this stays false even when the key is
            // present.
            if (Kind == Kinds.Exclusion && dependencyDictionary.TryGetValue("pfm_cydatra_exclusion_disables", out var exclusionDisables) && exclusionDisables is bool)
                ExclusionDisables = (bool)exclusionDisables;

            RequireStatus = requireStatus;
        }

        public static PFMDependencyPrototype NewDependencyPrototype(Kinds kind, Dictionary<string, object> dependencyDictionary, RequireStatuses? requireStatus = null)
        {
            // A missing or non-string target gives null rather than an exception, so callers must
            // check the result.
            if (!dependencyDictionary.TryGetValue("pfm_target", out var target) || !(target is string))
                return null;

            var dependencyPrototype = new PFMDependencyPrototype(kind, dependencyDictionary, (string)target, requireStatus);
            // Unknown means none of the five condition keys held a value of the expected type, so
            // such a dictionary also yields null.
            if (dependencyPrototype.ConditionKind == ConditionKinds.Unknown)
                return null;

            return dependencyPrototype;
        }
        #endregion
    }
}
