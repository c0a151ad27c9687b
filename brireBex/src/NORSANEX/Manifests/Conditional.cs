/*
 * Builds a condition from a dictionary. NewConditionalPrototype first turns each entry of the
 * pfm_target_conditions list into a TargetCondition. The private constructor then reads either the
 * exclusion flag or the pfm_require string, depending on the exclusion argument. Callers get null
 * rather than a Conditional with an empty TargetConditions list, and AllTargetPaths collects the
 * paths those conditions point at.
 */
using System.Collections.Generic;
using System.Linq;

namespace NORSANEX.Manifests
{
    public class Conditional
    {
        public enum Kinds
        {
            RequireIfTrue,
            ExclusionIfTrue
        }
        public enum RequireStatuses
        {
            Always,
            Push
        }

        public Kinds Kind { get; private set; }

        /// <summary>
        /// Null when pfm_require is absent, is not a string, or the condition is an exclusion; any
        /// string other than push, compared case-insensitively, maps to Always.
        /// </summary>
        public RequireStatuses? RequireStatus { get; private set; }
        /// <summary>
        /// False unless an exclusion's dictionary holds pfm_cydatra_exclusion_disables as a bool.
        /// </summary>
        public bool ExclusionDisables { get; private set; }

        public List<TargetCondition> TargetConditions { get; private set; } = new List<TargetCondition>();

        private Conditional() { }
        private Conditional(Dictionary<string, object> conditionDictionary, List<TargetCondition> targetConditions, bool exclusion=false)
        {
            if (exclusion)
            {
                Kind = Kinds.ExclusionIfTrue;

                if (conditionDictionary.TryGetValue("pfm_cydatra_exclusion_disables", out object exclusionObject) && exclusionObject is bool value)
                {
                    ExclusionDisables = value;
                }
            }
            else
            {
                Kind = Kinds.RequireIfTrue;

                if (conditionDictionary.TryGetValue("pfm_require", out object requireObject) && requireObject is string optionsString)
                {
                    if (optionsString.ToLower() == "push")
                    {
                        RequireStatus = RequireStatuses.Push;
                    }
                    else    // Treat any other value as the default of "Always"
                    {
                        RequireStatus = RequireStatuses.Always;
                    }
                }
            }

            TargetConditions = targetConditions;
        }


        public static Conditional NewConditionalPrototype(Dictionary<string, object> conditionDictionary, bool exclusion = false)
        {
            // Returns null when the key is missing or holds anything but a List<object>; list
            // entries that are not dictionaries are skipped by OfType, and entries that
            // TargetCondition rejects are dropped.
            if (!conditionDictionary.TryGetValue("pfm_target_conditions", out object conditionsObject) || !(conditionsObject is List<object> conditionArray)) { return null; }

            List<TargetCondition> targetConditions = new List<TargetCondition>();
            foreach (var conditionObject in conditionArray.OfType<Dictionary<string, object>>())
            {
                var targetCondition = TargetCondition.NewTargetConditionPrototype(conditionObject);
                if (targetCondition != null)
                {
                    targetConditions.Add(targetCondition);
                }
            }
            // If every entry was skipped or rejected, no Conditional is made; for example, a list
            // of two strings yields null.
            if (targetConditions.Count() == 0) { return null; }



            return new Conditional(conditionDictionary, targetConditions, exclusion);
        }

        public HashSet<string> AllTargetPaths()
        {
            // A set, so two target conditions on the same path contribute one entry.
            var targetPaths = new HashSet<string>();
            foreach (var targetCondition in this.TargetConditions)
            {
                targetPaths.Add(targetCondition.TargetPath);
            }
            return targetPaths;
        }
    }
}
