/*
 * Links a source preference key to a target key and re-evaluates a condition from a dependency
 * prototype when the target's Value changes or, for array targets, its child list changes.
 * NewDependency rejects combinations the conditions cannot handle, then subscribes to the target's
 * events. EvaluateDependency tests the first condition the prototype sets. When the boolean result
 * flips, it stores the result in LastEvaluationResult and notifies the source key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace brireBex.Model
{
    public class Dependency
    {
        /// <summary>
        /// The key told through DependencyEvaluationDidChange whenever the evaluation result flips.
        /// </summary>
        PreferenceKey Source;
        /// <summary>
        /// The key whose value is tested; its PropertyChanged and, for arrays, its list's
        /// ListChanged events drive re-evaluation.
        /// </summary>
        PreferenceKey Target;
        public Prototype.PFMDependencyPrototype Prototype;

        /// <summary>
        /// Starts false, so a first evaluation that also yields false does not notify the source.
        /// </summary>
        public bool LastEvaluationResult;

        private Dependency() { }
        private Dependency(PreferenceKey source, PreferenceKey target, Prototype.PFMDependencyPrototype prototype)
        {
            Source = source;
            Target = target;
            Prototype = prototype;
        }

        /// <summary>
        /// Returns null for a dictionary target, an array target with a range-list condition, a
        /// non-array target with a contains-any condition, or a source equal to the target.
        /// </summary>
        public static Dependency NewDependency(PreferenceKey source, PreferenceKey target, Prototype.PFMDependencyPrototype prototype)
        {
            switch (target.Prototype.Kind)
            {
                case brireBex.Prototype.PFMKeyPrototype.Kinds.array:
                    if ((prototype.ConditionKind == brireBex.Prototype.PFMDependencyPrototype.ConditionKinds.RangeList) ||
                        (prototype.ConditionKind == brireBex.Prototype.PFMDependencyPrototype.ConditionKinds.NotRangeList))
                    {
                        return null;
                    }
                    break;
                case brireBex.Prototype.PFMKeyPrototype.Kinds.dictionary:
                    return null;
            }

            if ((target.Prototype.Kind != brireBex.Prototype.PFMKeyPrototype.Kinds.array) &&
                ((prototype.ConditionKind == brireBex.Prototype.PFMDependencyPrototype.ConditionKinds.ContainsAny) ||
                (prototype.ConditionKind == brireBex.Prototype.PFMDependencyPrototype.ConditionKinds.NotContainsAny)))
            {
                return null;
            }

            if (source == target)
            {
                return null;
            }
             
            Dependency retval = new Dependency(source, target, prototype);
            // No evaluation runs here, so LastEvaluationResult stays false until the target
            // changes or EvaluateDependency is called.
            target.PropertyChanged += retval.TargetPropertyChanged;
            retval.IfTargetIsListObserveItemManipulation();

            return retval;
        }

        void TargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value affect the result; other property notifications are ignored.
            if (e.PropertyName != "Value")
                return;

            EvaluateDependency();
            // A new Value may be a different BindingList, so its ListChanged event is hooked too.
            IfTargetIsListObserveItemManipulation();
        }

        void IfTargetIsListObserveItemManipulation()
        {
            if (Target.Prototype.Kind == brireBex.Prototype.PFMKeyPrototype.Kinds.array)
            {
                // An array key's Value is expected to be a BindingList of child keys; any other
                // value is skipped.
                var list = Target.Value as BindingList<PreferenceKey>;
                if (list != null)
                {
                    list.ListChanged += HandleListChanges;
                }
            }
        }

        /// <summary>
        /// Any ListChanged notification triggers a full re-evaluation of the condition.
        /// </summary>
        public void HandleListChanges(object sender, ListChangedEventArgs e)
        {
            EvaluateDependency();
        }

        /// <summary>
        /// Only the first non-null condition is tested, in the order contains-any,
        /// not-contains-any, range list, not-range list, present; the negated forms invert the
        /// shared test. If none is set, the stored result is left unchanged.
        /// </summary>
        public void EvaluateDependency()
        {
            List<object> containsAny = Prototype.ContainsAny;
            if (containsAny != null)
            {
                ProcessEvaluation(EvaluateContainsAny(containsAny));
                return;
            }
            List<object> notContainsAny = Prototype.NotContainsAny;
            if (notContainsAny != null)
            {
                ProcessEvaluation(!EvaluateContainsAny(notContainsAny));
                return;
            }
            List<object> rangeList = Prototype.RangeList;
            if (rangeList != null)
            {
                ProcessEvaluation(EvaluateRangeList(rangeList));
                return;
            }
            List<object> notRangeList = Prototype.NotRangeList;
            if (notRangeList != null)
            {
                ProcessEvaluation(!EvaluateRangeList(notRangeList));
                return;
            }
            bool? present = Prototype.Present;
            if (present.HasValue)
            {
                var value = present.GetValueOrDefault();
                ProcessEvaluation(EvaluatePresent(value));
                return;
            }
        }

        void ProcessEvaluation(bool newEvaluationResult)
        {
            // Notifies only on a flip: a false result followed by true notifies once, while true
            // followed by true does nothing.
            if (newEvaluationResult != LastEvaluationResult)
            {
                LastEvaluationResult = newEvaluationResult;
                Source.DependencyEvaluationDidChange();
            }
        }

        /// <summary>
        /// True when the target value equals any range item of the CLR type matching the target's
        /// kind. A missing target or a null value gives false. For example, an integer target
        /// holding 5 with range list [3, 5] returns true at the second item.
        /// </summary>
        bool EvaluateRangeList(List<object> rangeList)
        {
            PreferenceKey target = Target;
            if (target == null)
            {
                return false;
            }

            object targetValue = target.Value;
            if (targetValue == null)
            {
                return false;
            }

            foreach (object rangeItem in rangeList)
            {
                switch (target.Prototype.Kind)
                {
                    case brireBex.Prototype.PFMKeyPrototype.Kinds.boolean:
                        // Both values must be exactly this type, so mismatched items are passed
                        // over; a boxed long 5 never matches an int 5.
                        if ((targetValue is bool targetBool) && (rangeItem is bool rangeBool))
                        {
                            if (targetBool == rangeBool)
                                return true;
                        }
                        break;

                    case brireBex.Prototype.PFMKeyPrototype.Kinds.integer:
                        if ((targetValue is int targetInt) && (rangeItem is int rangeInt))
                        {
                            if (targetInt == rangeInt)
                                return true;
                        }
                        break;

                    case brireBex.Prototype.PFMKeyPrototype.Kinds.real:
                        // Doubles are compared exactly, with no tolerance.
                        if ((targetValue is double targetReal) && (rangeItem is double rangeReal))
                        {
                            if (targetReal == rangeReal)
                                return true;
                        }
                        break;

                    case brireBex.Prototype.PFMKeyPrototype.Kinds.@string:
                        string targetString = targetValue as string;
                        if (targetString != null)
                        {
                            var rangeString = rangeItem as string;
                            if (rangeString != null)
                            {
                                if (targetString == rangeString)
                                    return true;
                            }
                        }
                        break;

                    case brireBex.Prototype.PFMKeyPrototype.Kinds.data:
                        // Data values match when both byte lists hold the same bytes in the same
                        // order.
                        var targetData = targetValue as List<byte>;
                        if (targetData != null)
                        {
                            var rangeData = rangeItem as List<byte>;
                            if (rangeData != null)
                            {
                                if (targetData.SequenceEqual(rangeData))
                                    return true;
                            }
                        }
                        break;

                    // Other kinds, such as arrays, never match a range item.
                    default:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any child key's Value is among the listed values. Contains uses each value's
        /// Equals, so a boxed int 1 does not match a boxed long 1. A non-array target, or a Value
        /// that is not a BindingList, gives false.
        /// </summary>
        bool EvaluateContainsAny(List<object> containsAny)
        {
            PreferenceKey target = Target;
            if (target == null)
            {
                return false;
            }
            if (target.Prototype.Kind != brireBex.Prototype.PFMKeyPrototype.Kinds.array)
            {
                return false;
            }
            BindingList<PreferenceKey> targetList = target.Value as BindingList<PreferenceKey>;
            if (targetList == null)
            {
                return false;
            }

            return targetList.Select(preferenceKey => preferenceKey.Value).ToList().Any(value => containsAny.Contains(value));
        }


        /// <summary>
        /// Compares whether the target has a non-null Value with the wanted presence: a set value
        /// with present true gives true, and a null value with present false also gives true.
        /// </summary>
        bool EvaluatePresent(bool present)
        {
            PreferenceKey target = Target;
            if (target == null)
            {
                return false;
            }
            bool value = target.Value != null;
            return value == present;
        }

    }
}
