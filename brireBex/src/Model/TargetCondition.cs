using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using NORSANEX.Manifests;
using static brireBex.Prototype.PFMKeyPrototype;

namespace brireBex.Model
{
	/// <summary>
	/// Checks one manifest condition against a live preference key and caches the outcome in
	/// LastEvaluationResult.
	/// </summary>
	internal class TargetCondition
	{
		public NORSANEX.Manifests.TargetCondition Prototype { get; private set; }
		public PreferenceKey Target { get; private set; }
		public bool LastEvaluationResult { get; private set; }

		private TargetCondition() { }

		private TargetCondition(PreferenceKey target, NORSANEX.Manifests.TargetCondition prototype)
		{
			this.Target = target;
			this.Prototype = prototype;
		}

		public static TargetCondition? NewTargetCondition(PreferenceKey target, NORSANEX.Manifests.TargetCondition prototype)
		{
			// Returns null when the key has no data type or the condition cannot test that type,
			// so callers never hold an inapplicable condition.
			if (!(target.Prototype.KeySchema.DataType is KeySchema.DataTypes dataType) || !prototype.SupportsPreferenceType(dataType))
			{
				return null;
			}

			return new TargetCondition(target, prototype);
		}

		public bool Evaluate()
		{
			// prepare a list to hold results of evaluations performed
			List<bool> evaluationResults = new List<bool>();

			// Evaluate ContainsAny
			var containsAny = this.Prototype.ContainsAny;
			if (containsAny != null)
			{
				evaluationResults.Add(this.EvaluateContainsAny(containsAny.Value));
			}

			// Evaluate NotContainsAny
			var notContainsAny = this.Prototype.NotContainsAny;
			if (notContainsAny != null)
			{
				evaluationResults.Add(!this.EvaluateContainsAny(notContainsAny.Value));
			}

			// Evaluate RangeList
			var rangeList = this.Prototype.RangeList;
			if (rangeList != null)
			{
				evaluationResults.Add(this.EvaluateRangeList(rangeList.Value));
			}

			// Evaluate NotRangeList
			var notRangeList = this.Prototype.NotRangeList;
			if (notRangeList != null)
			{
				evaluationResults.Add(!this.EvaluateRangeList(notRangeList.Value));
			}

			// Evaluate Present
			var present = this.Prototype.Present;
			if (present != null)
			{
				evaluationResults.Add(this.EvaluatePresent(present.Value));
			}

			// Determine whether all evaluations performed have yieled true
			this.LastEvaluationResult = evaluationResults.Contains(false) == false && evaluationResults.Count() > 0;
			return this.LastEvaluationResult;
		}

		private bool EvaluateRangeList(
			ImmutableArray<object> rangeList)
		{
			var target = this.Target;
			if (target == null)
			{
				return false;
			}

			// only evalatuate preferences that are being written.
			var targetIsWritingOut = target.IsWritingOut;
			if (targetIsWritingOut == false)
			{
				return false;
			}

			var targetValue = target.Value;
			if (targetValue == null)
			{
				return false;
			}

			// Matches by equality against each allowed item; the first hit returns true, and items
			// of a mismatched type are skipped silently.
			foreach (var rangeListItem in rangeList)
			{
				switch (target.Prototype.Kind)
				{
					case Kinds.boolean:
					{
						if (targetValue is bool targetValueBool)
						{
							if (rangeListItem is bool rangeListValueBool)
							{
								if (targetValueBool == rangeListValueBool)
								{
									return true;
								}
							}
						}

						break;
					}
					case Kinds.integer:
					{
						// Both sides go through TryGetInt64, so integers stored as different
						// numeric types still compare by value.
						if (targetValue.TryGetInt64(out var targetValueInt64) && rangeListItem.TryGetInt64(out var rangeListValueInt64))
						{
							if (targetValueInt64 == rangeListValueInt64)
							{
								return true;
							}
						}

						break;
					}
					case Kinds.real:
					{
						if (targetValue is double targetValueDouble)
						{
							if (rangeListItem is double rangeListValueDouble)
							{
								// Exact double equality; 0.1+0.2 will not match a listed 0.3.
								if (targetValueDouble == rangeListValueDouble)
								{
									return true;
								}
							}
						}

						break;
					}
					case Kinds.@string:
					{
						string? targetValueString = targetValue as string;
						if (targetValueString != null)
						{
							string? rangeListValueString = rangeListItem as string;
							if (rangeListValueString != null)
							{
								if (targetValueString == rangeListValueString)
								{
									return true;
								}
							}
						}

						break;
					}
					case Kinds.data:
					{
						byte[]? targetData = targetValue as byte[];
						if (targetData != null)
						{
							byte[]? rangeListData = rangeListItem as byte[];
							if (rangeListData != null)
							{
								if (targetData.SequenceEqual(rangeListData))
								{
									return true;
								}
							}
						}

						break;
					}
					case Kinds.date:
					{
						if (targetValue is System.DateTime targetDateTime)
						{
							if (rangeListItem is System.DateTime rangeListDateTime)
							{
								if (targetDateTime == rangeListDateTime)
								{
									return true;
								}
							}
						}

						break;
					}
				}
			}

			return false;
		}

		private bool EvaluateContainsAny(ImmutableArray<object> containsAny)
		{
			var target = this.Target;
			if (target == null)
			{
				return false;
			}

			// only evalatuate preferences that are being written.
			var targetIsWritingOut = target.IsWritingOut;
			if (targetIsWritingOut == false)
			{
				return false;
			}

			switch (target.Prototype.Kind)
			{
				case Kinds.array:
				{
					// get the targets array.
					if (target.Value is not System.ComponentModel.BindingList<PreferenceKey> targetArray)
					{
						return false;
					}

					// extract the targets values
					var targetValues = targetArray.Select((PreferenceKey preferenceKey) => preferenceKey.Value).ToList();
					// True when any element value equals a listed value, using object equality, so
					// a boxed 1 matches only a boxed 1 of the same type.
					return targetValues.Any((object value) => {
						// check that the target value is in the containsAny array.
						return containsAny.Contains(value);
					});
				}
				case Kinds.data:
				{
					var targetDataValue = target.Value;
					var targetData = targetDataValue as byte[];
					if (targetData == null)
					{
						return false;
					}

					return containsAny.
						OfType<byte[]>().    // ignore non-byte[] values. Such values ought never be present, but will be ignored if found.
						Any(
						(byte[] value) => {    // if any containsAny byte arrays are present in the target byte array.
							// ... so long as all the bytes in the candidate value are present in the target data
							return value.Except(targetData).Any() == false;    // .... then the containsAny value is present in the target data.
						});
				}
				case Kinds.@string:
				{
					object? targetValue = target.Value;
					string? targetString = targetValue as string;
					if (targetString == null)
					{
						return false;
					}

					return containsAny.
						OfType<string>().    // ignore non-string values. Such values ought never be present, but will be ignored if found.
						Any(
						(string value) => {    // if any containsAny strings are present in the target string.
							// Ordinal substring test, case-sensitive; an empty listed string
							// matches any target string.
							return targetString.Contains(value);    // .... then the containsAny value is present in the target data.
						});
				}
				default:
				{
					return false;
				}
			}
		}

		private bool EvaluatePresent(bool present)
		{
			var target = this.Target;
			if (target == null)
			{
				return false;
			}

			// With present false this is true exactly when the key is not being written.
			return target.IsWritingOut == present;
		}
	}
}
