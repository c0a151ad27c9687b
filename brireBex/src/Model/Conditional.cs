using System;
using System.Collections.Generic;
using System.Linq;

using NORSANEX.Manifests;

using static System.Diagnostics.Debug;

namespace brireBex.Model
{
	/// <summary>
	/// Wrapper class for Conditional that connects Target PreferenceKeys to individual TargetConditions and triggers
	/// evaluation of TargetConditions when a Target value changes.
	/// </summary>
	public class Conditional
	{
		/// <summary>
		/// Connects one source key to the target keys whose values decide it, and re-evaluates when
		/// a target value changes.
		/// </summary>
		public NORSANEX.Manifests.Conditional Prototype { get; private set; }
		PreferenceKey Source;
		List<TargetCondition> TargetConditions;
		public bool LastEvaluationResult { get; private set; }

		private Conditional () { }
		Conditional (NORSANEX.Manifests.Conditional prototype, PreferenceKey source, List<TargetCondition> targetConditions) {
			this.Source			= source;
			this.TargetConditions	= targetConditions;
			this.Prototype 			= prototype;
		}
		
		public static Conditional NewConditional (
			NORSANEX.Manifests.Conditional prototype,
			PreferenceKey			source,
			Dictionary<string, PreferenceKey> targetMap
		) {
			// make TargetConditions
			List<TargetCondition> TargetConditions = new List<TargetCondition>();
			foreach (var manifestTargetCondition in prototype.TargetConditions) {
				// Target paths absent from the map are skipped silently, as are conditions that
				// return null.
				if (targetMap.TryGetValue (manifestTargetCondition.TargetPath, out PreferenceKey preferenceKeyTarget)) {
					var targetCondition = TargetCondition.NewTargetCondition (preferenceKeyTarget, manifestTargetCondition);
					if (targetCondition != null) { TargetConditions.Add (targetCondition); }
				}
			}
			// With no usable target condition no Conditional is made and the caller gets null.
			if (TargetConditions.Count () == 0) { return null; }

			// make Conditional
			Conditional conditional = new Conditional (prototype, source, TargetConditions);
			
			// observe changes in Target.value
			foreach (PreferenceKey target in new HashSet<PreferenceKey> (TargetConditions.Select (targetCondition => targetCondition.Target))) {
				// The set ensures each target is subscribed once even when several conditions
				// share it.
				target.PropertyChanged += conditional.TargetPropertyChanged;
			}
			return conditional;
		}

		void TargetPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only changes to "Value" matter; other property changes are ignored.
			if (e.PropertyName != "Value") { return; }
			if (sender is PreferenceKey target) {
				this.EvaluateFor (target);
			}
		}

		public void Evaluate () {
			// Full re-evaluation of every target condition, used where no incremental state can be
			// trusted.
			ProcessEvaluation (EvaluateTargetConditions (TargetConditions));
		}
		
		/// <summary>
		///	evaluates conditional, given that target's value has changed
		/// </summary>
		void EvaluateFor (PreferenceKey target) {
			// figure out which targetConditions to actually evaluate
			List<TargetCondition> targetConditionsOfEvaluatedTarget = TargetConditions.Where (targetCondition => targetCondition.Target == target).ToList();

			// evaluate all these targetConditions as a whole
			bool lastEvaluationResults   = LastEvaluationResultOfTargetConditions (targetConditionsOfEvaluatedTarget);
			// Only the changed target's conditions are re-run; the others contribute their cached
			// LastEvaluationResult.
			bool currentEvaluationResult = EvaluateTargetConditions (targetConditionsOfEvaluatedTarget);
			
			// nothing's changed -> done
			if (currentEvaluationResult == lastEvaluationResults) { return; }
			// conditional turns false -> turn whole evaluation false
			if (!currentEvaluationResult) { ProcessEvaluation (false); return; }
			// otherwise conditional turns true (lastEvaluationResults == false)
			// if only this target is conditional -> whole condition is true
			if (TargetConditions.Count () == targetConditionsOfEvaluatedTarget.Count ()) { ProcessEvaluation (true); return; }
			// otherwise conditional consists of multiple targets
			// get all other targetConditions for multi-target evaluation
			List<TargetCondition> otherTargetConditions = TargetConditions.Where (targetCondition => !(targetConditionsOfEvaluatedTarget.Contains (targetCondition))).ToList();
			// multi-target evaluation: also incorporate last evaluation results of other TargetConditions
			ProcessEvaluation (LastEvaluationResultOfTargetConditions (otherTargetConditions));
		}

		// evaluates an array of target conditions
		bool EvaluateTargetConditions (List<TargetCondition> targetConditions) {
			// Plain AND with no short-circuit, so every condition's Evaluate runs and can update
			// its own cached result.
			bool evaluationResult = true;
			foreach (TargetCondition targetCondition in targetConditions) {
				bool evaluationResultOfTargetCondition	= targetCondition.Evaluate();
				evaluationResult					   &= evaluationResultOfTargetCondition;
			}
			// An empty list counts as false, not true, so a conditional never holds vacuously.
			return (targetConditions.Count () != 0) && evaluationResult;
		}

		// collect last evaluation results of target conditions
		bool LastEvaluationResultOfTargetConditions (List<TargetCondition> targetConditions) {
			foreach (TargetCondition targetCondition in targetConditions) {
				if (!targetCondition.LastEvaluationResult) { return false; }
			}
			// All cached results true and at least one condition present; an empty list gives
			// false.
			return (targetConditions.Count () > 0);
		}

		void ProcessEvaluation (bool newEvaluationResult) {
			// The source is told only on a real flip, so repeated equal results fire nothing.
			if (newEvaluationResult != this.LastEvaluationResult) {
				this.LastEvaluationResult = newEvaluationResult;
				this.Source.ConditionalEvaluationDidChange ();
			}
		}
	}
}
