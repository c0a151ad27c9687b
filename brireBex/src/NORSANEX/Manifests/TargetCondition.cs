/*
 * Holds one target condition read from a dictionary. The static factory checks that pfm_target is
 * a string and that at least one of the five test keys exists. The private constructor copies each
 * test whose value is a List<object>, or for pfm_present a bool, into a nullable property.
 * SupportsPreferenceType then tells whether those tests fit the data type of the targeted key.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace NORSANEX.Manifests
{
    public class TargetCondition
    {
        /// <summary>
        /// Each test stays null unless its key held the expected type, so null means the test is
        /// absent rather than empty.
        /// </summary>
        public ImmutableArray<object>? ContainsAny { get; private set; }
        public ImmutableArray<object>? NotContainsAny { get; private set; }
        public ImmutableArray<object>? RangeList { get; private set; }
        public ImmutableArray<object>? NotRangeList { get; private set; }
        public bool? Present { get; private set; }
        public string TargetPath { get; private set; }
        private TargetCondition() { }
        private TargetCondition(string targetPath, Dictionary<string, object> dependencyDictionary)
        {
            TargetPath = targetPath;

            if (dependencyDictionary.TryGetValue("pfm_contains_any", out object containsAnyObject) && containsAnyObject is List<object> containsAnyArray)
            {
                ContainsAny = containsAnyArray.ToImmutableArray();
            }

            if (dependencyDictionary.TryGetValue("pfm_n_contains_any", out object notContainsAnyObject) && notContainsAnyObject is List<object> notContainsAnyArray)
            {
                NotContainsAny = notContainsAnyArray.ToImmutableArray();
            }

            if (dependencyDictionary.TryGetValue("pfm_range_list", out object rangeListObject) && rangeListObject is List<object> rangeList)
            {
                RangeList = rangeList.ToImmutableArray();
            }

            if (dependencyDictionary.TryGetValue("pfm_n_range_list", out object notRangeListObject) && notRangeListObject is List<object> notRangeList)
            {
                NotRangeList = notRangeList.ToImmutableArray();
            }

            if (dependencyDictionary.TryGetValue("pfm_present", out object presentObject) && presentObject is bool present)
            {
                Present = present;
            }
        }



        public static TargetCondition NewTargetConditionPrototype(Dictionary<string, object> conditionDictionary)
        {
            // "pfm_target"
            if (!conditionDictionary.TryGetValue("pfm_target", out var targetObject) || !(targetObject is string targetPath)) { return null; }
            // Only key presence is checked here, so a key holding a non-list value passes this
            // test yet leaves its property null.
            if (!conditionDictionary.ContainsKey("pfm_contains_any") && !conditionDictionary.ContainsKey("pfm_n_contains_any") && !conditionDictionary.ContainsKey("pfm_range_list") && !conditionDictionary.ContainsKey("pfm_n_range_list") && !conditionDictionary.ContainsKey("pfm_present")) { return null; }

            return new TargetCondition(targetPath, conditionDictionary);
        }

        /// <summary>
        /// Rejects tests that do not fit the type: dictionaries allow only Present, arrays disallow
        /// the range lists, and boolean, integer, real and date keys disallow the contains lists.
        /// For example, a condition with RangeList on an array returns false, while any type
        /// without a case here returns true.
        /// </summary>
        public bool SupportsPreferenceType(KeySchema.DataTypes targetType)
        {
            switch (targetType)
            {
                case KeySchema.DataTypes.dictionary:
                    if (RangeList != null || NotRangeList != null || ContainsAny != null || NotContainsAny != null) { return false; }
                    break;

                case KeySchema.DataTypes.array:
                    if (RangeList != null || NotRangeList != null) { return false; }
                    break;

                case KeySchema.DataTypes.boolean:
                    if (ContainsAny != null || NotContainsAny != null) { return false; }
                    break;

                case KeySchema.DataTypes.integer:
                case KeySchema.DataTypes.real:
                    if (ContainsAny != null || NotContainsAny != null) { return false; }
                    break;

                case KeySchema.DataTypes.date:
                    if (ContainsAny != null || NotContainsAny != null) { return false; }
                    break;
            }

            return true;
        }
    }
}
