/*
 * PreferenceKey holds one node of a preference tree that is shaped by a PFMKeyPrototype. The
 * node's value lives in a WPF dependency property, and its children are PreferenceKey instances
 * stored either in a Dictionary<string, object> (dictionary kind) or in a
 * BindingList<PreferenceKey> (array kind). The constructors coerce JSON-like input into the
 * prototype's kind and build child keys recursively through the static
 * InstantiateDictionarySubkeys and InstantiateArraySubkeys. Every dependency property change
 * funnels through OnPropertyChanged. That handler recomputes IsWritingOut and Required, pushes
 * exclusion state down to dictionary children, and sends Value notifications up the parent chain.
 * SerializableValues turns the tree back into plain objects for plist export and Duplicate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using NORSANEX.Manifests;
using NORSANEX.Manifests.Extensions;
using Claunia.PropertyList;
using Functional;
using brireBex.Prototype;
using brireBex.Helpers;

namespace brireBex.Model
{
	[DebuggerDisplay("{typeof(PreferenceKey).FullName} {Prototype.Name}")]
	public class PreferenceKey : DependencyObject, INotifyPropertyChanged
	{
		// Additional public members

		public delegate void PropertyChangedDelegate();
		/// <summary>
		/// Raised from OnPropertyChanged only when ExcludedHiddenByConditional changes, before
		/// children are re-evaluated.
		/// </summary>
		public event PropertyChangedDelegate ExcludedHiddenByConditionalChanged;
		/// <summary>
		/// Raised from OnPropertyChanged after Required changes and after container children have
		/// reset their own requirement.
		/// </summary>
		public event PropertyChangedDelegate RequiredChanged;
		/// <summary>
		/// Raised only for the names "Value", "Excluded" and "IsWritingOut", not for every
		/// dependency property.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		public enum RequirementTypes { None, Fixed, Conditional }

		// Defaults Manager Prototype

		public PFMKeyPrototype Prototype { get; private set; }

		// Conditionals, Exclusions

		public List<Conditional> Conditionals { get; private set; }

		// Properties

		public object Value
		{
			get
			{
				// Backed by ValueProperty, so every assignment runs OnPropertyChanged, which
				// recomputes IsWritingOut and notifies each ancestor in turn.
				return GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
			}
		}
		public PreferenceKey ParentKey
		{
			get
			{
				// ParentKeyProperty is registered with type object, hence the cast; assigning a
				// parent makes this key reset IsWritingOut and Required.
				return GetValue(ParentKeyProperty) as PreferenceKey;
			}
			set
			{
				SetValue(ParentKeyProperty, value);
			}
		}

		/// <summary>
		/// Created on the first LinkPayloadReferences call for a prototype with a PayloadReference,
		/// and reused on later calls.
		/// </summary>
		private PayloadReferenceHelper payloadReferenceHelper;
		/// <summary>
		/// Set only on keys built with a payload; the Payload property falls back to the nearest
		/// ancestor that has one.
		/// </summary>
		public Payload ParentPayload;
		
		public bool ExcludedHiddenByConditional
		{
			get
			{
				// Set by ConditionalEvaluationDidChange from this key's hiding exclusions and the
				// parent's hidden state.
				return (bool)GetValue(ExcludedHiddenByConditionalProperty);
			}
			set
			{
				SetValue(ExcludedHiddenByConditionalProperty, value);
			}
		}
		public bool ExcludedDisabledByConditional
		{
			get
			{
				// Set by ConditionalEvaluationDidChange from disabling exclusions, the parent's
				// disabled state, and hiding exclusions converted by AllExclusionsShouldDisable.
				return (bool)GetValue(ExcludedDisabledByConditionalProperty);
			}
			set
			{
				SetValue(ExcludedDisabledByConditionalProperty, value);
			}
		}
		public bool RequiredByConditional
		{
			get
			{
				// True when any own RequireIfTrue conditional last evaluated true; it is not
				// inherited from the parent, and a change triggers ResetRequirement.
				return (bool)GetValue(RequiredByConditionalProperty);
			}
			set
			{
				SetValue(RequiredByConditionalProperty, value);
			}
		}
		public bool IsWritingOut
		{
			get
			{
				// Derived state computed by ResetIsWritingOut; a change makes dictionary children
				// reset their requirement and makes the parent recompute its own flag.
				return (bool)GetValue(IsWritingOutProperty);
			}
			set
			{
				SetValue(IsWritingOutProperty, value);
			}
		}
		public bool Required
		{
			get
			{
				// Result of ResetRequirement; for dictionary and array keys, a change makes every
				// child reset its requirement.
				return (bool)GetValue(RequiredProperty);
			}
			set
			{
				SetValue(RequiredProperty, value);
			}
		}

		/// <summary>
		/// When true, ConditionalEvaluationDidChange turns a hiding exclusion into a disabling one.
		/// </summary>
		private bool allExclusionsShouldDisable = false;
		public bool AllExclusionsShouldDisable
		{
			get { return allExclusionsShouldDisable;  }
			set
			{
				var oldValue = allExclusionsShouldDisable;
				allExclusionsShouldDisable = value;
				if (allExclusionsShouldDisable != oldValue)
				{
					// Re-evaluation matters only while some exclusion is active; if both flags are
					// false, the conversion has nothing to act on and the outcome would be
					// unchanged.
					var stateWillChange = ExcludedHiddenByConditional || ExcludedDisabledByConditional;
					if (stateWillChange)
						ConditionalEvaluationDidChange();
				}
			}
		}

		public bool Excluded
		{
			get
			{
				return ExcludedDisabledByConditional || ExcludedHiddenByConditional;
			}
		}

		/// <summary>
		/// True if this key or any ancestor has an ExclusionIfTrue conditional, whether or not it
		/// currently evaluates true. When hidingExclusionsOnly is set, disabling exclusions are
		/// skipped, and the search continues to the parent if no own conditional qualifies.
		/// </summary>
		public bool IsExclusionConditional(bool hidingExclusionsOnly = false)
		{
			if (Conditionals != null)
				foreach (var conditional in Conditionals)
					if (conditional.Prototype.Kind == NORSANEX.Manifests.Conditional.Kinds.ExclusionIfTrue)
					{
						if (hidingExclusionsOnly && conditional.Prototype.ExclusionDisables == true)
							continue;

						return true;
					}

			if (ParentKey != null)
				return ParentKey.IsExclusionConditional(hidingExclusionsOnly);

			return false;
		}

		public RequirementTypes RequirementType
		{
			get
			{
				// Fixed only when this prototype and every ancestor's prototype are Required; a
				// required key under an optional parent is Conditional.
				if (Prototype.Required)
				{
					if (ParentKey == null)
						return RequirementTypes.Fixed;
					if (ParentKey.RequirementType == RequirementTypes.Fixed)
						return RequirementTypes.Fixed;
					return RequirementTypes.Conditional;
				}

				// A non-required key that carries at least one RequireIfTrue conditional counts as
				// Conditionally required.
				var someConditionalsRequire = Conditionals?.Any(conditional => conditional.Prototype.Kind == NORSANEX.Manifests.Conditional.Kinds.RequireIfTrue) ?? false;
				if (someConditionalsRequire)
					return RequirementTypes.Conditional;

				return RequirementTypes.None;
			}
		}

		public int? GroupOrInheritedGroupIndex
		{
			get
			{
				// Walks up the ancestors to the first prototype with a DisplayGroupIndex; the
				// result is null if none has one.
				if (Prototype.DisplayGroupIndex != null)
					return Prototype.DisplayGroupIndex;

				return ParentKey?.GroupOrInheritedGroupIndex;
			}
		}

		public Payload Payload
		{
			get
			{
				// The nearest ancestor's ParentPayload, or null if no ancestor has one.
				return ParentPayload ?? ParentKey?.Payload;
			}
		}

		public bool IsValueEmpty
		{
			get
			{
				var value = Value;
				if (value == null)
					return true;

				// Only array, data, dictionary and string kinds can be empty once the value is
				// non-null. An array holding a raw List<object> is not treated as empty even when
				// the list has no items.
				switch (Prototype.Kind)
				{
					case PFMKeyPrototype.Kinds.array when Value is BindingList<PreferenceKey> && (Value as BindingList<PreferenceKey>).Count() == 0:
						return true;
					case PFMKeyPrototype.Kinds.data when Value is byte[] && (Value as byte[]).Count() == 0:
						return true;
					case PFMKeyPrototype.Kinds.dictionary when Value is Dictionary<string, object> && (Value as Dictionary<string, object>).Count() == 0:
						return true;
					case PFMKeyPrototype.Kinds.@string when Value is string && (Value as string).Count() == 0:
						return true;
					default:
						return false;
				}
			}
		}

		public bool IsValueNull
		{
			get
			{
				return Value == null;
			}
		}

		// Initializers

		private void CommonInitialization(PFMKeyPrototype prototype, PreferenceKey parentKey = null, Payload parentPayload = null)
		{
			Prototype = prototype;
			ParentPayload = parentPayload;
			// The parent is assigned only when given. The constructors have not set up
			// Conditionals yet, so this first evaluation only picks up the parent's exclusion
			// state.
			if (parentKey != null)
			{
				ParentKey = parentKey;
				ConditionalEvaluationDidChange();
			}
		}

		public PreferenceKey(PFMKeyPrototype prototype, PreferenceKey parentKey = null, Payload parentPayload = null)
		{
			CommonInitialization(prototype, parentKey, parentPayload);
			// Value is still null here, so IsWritingOut becomes false.
			ResetIsWritingOut();
			// Requirement depends on the parent's IsWritingOut and Required, so it is computed
			// after the parent is set.
			ResetRequirement();

			// Default dictionary value, if necessary
			if (Prototype.Kind == PFMKeyPrototype.Kinds.dictionary && !Prototype.RepresentsCustomDictionary)
				Value = InstantiateDictionarySubkeys();
			
			// Runs after Value is final, so a payload reference helper sees the completed value.
			LinkPayloadReferences();
		}

		public PreferenceKey(PFMKeyPrototype prototype, object value, PreferenceKey parentKey = null, Payload parentPayload = null)
		{
			CommonInitialization(prototype, parentKey, parentPayload);
			ResetIsWritingOut();
			ResetRequirement();

			// JSON value coercion
			switch (Prototype.Kind)
			{
				// The bool case is tested first, so an actual bool never falls into the
				// integer-to-boolean coercion below.
				case PFMKeyPrototype.Kinds.boolean when value is bool:
					bool b = (bool)value;
					Value = b;
					break;
				case PFMKeyPrototype.Kinds.boolean when value.TryGetInt64(out long i):
					// Only 0 and 1 map to false and true; any other integer leaves Value null.
					switch (i)
					{
						case 0:
							Value = false;
							break;
						case 1:
							Value = true;
							break;
					}
					break;

				case PFMKeyPrototype.Kinds.integer when value.TryGetInt64(out long l):
					Value = l;
					break;

				// Only a double is accepted for real; an integer input matches no case and leaves
				// Value null.
				case PFMKeyPrototype.Kinds.real when value is double:
					double d = (double)value;
					Value = d;
					break;

				case PFMKeyPrototype.Kinds.@string when value is string s:
					Value = s;
					break;

				case PFMKeyPrototype.Kinds.data when JSONCompatibility.DataFromJSONCompatible(value) != null:
					Value = JSONCompatibility.DataFromJSONCompatible(value);
					break;

				case PFMKeyPrototype.Kinds.date when JSONCompatibility.DateFromJSONCompatible(value) != null:
					// The converter is called again here, and its nullable result is unwrapped.
					Value = JSONCompatibility.DateFromJSONCompatible(value).Value;
					break;

				case PFMKeyPrototype.Kinds.dictionary when value is Dictionary<string, object> dictionary:
					// With subkey prototypes the entries become PreferenceKey children; without
					// them the raw dictionary is kept as the value.
					if ((Prototype.Subkeys?.Count ?? 0) > 0)
						Value = InstantiateDictionarySubkeys(dictionary);
					else
						Value = dictionary;
					break;

				case PFMKeyPrototype.Kinds.array when value is List<object> a:
					// If a value's type does not fit the prototype kind, no case matches and Value
					// stays null.
					Value = InstantiateArraySubkeys(a);
					break;
			}

			// Runs after Value is final, so a payload reference helper sees the completed value.
			LinkPayloadReferences();
		}

		public PreferenceKey(PFMKeyPrototype prototype, object instantiatedValue)
		{
			// Builds a key with no parent or payload from a value whose children may already be
			// PreferenceKey instances.
			CommonInitialization(prototype);
			ResetIsWritingOut();
			ResetRequirement();
			Value = instantiatedValue;
			// Each contained key is re-parented to this key; that assignment makes each one reset
			// IsWritingOut and Required.
			if (Prototype.Kind == PFMKeyPrototype.Kinds.array && Value is IEnumerable<object> array)
				foreach (var item in array.OfType<PreferenceKey>())
					item.ParentKey = this;
			else if (Prototype.Kind == PFMKeyPrototype.Kinds.dictionary && Value is Dictionary<string, object> dict)
				foreach (var item in dict.Values.OfType<PreferenceKey>())
					item.ParentKey = this;
		}

		private Dictionary<string, object> InstantiateDictionarySubkeys(Dictionary<string, object> valueDictionary = null)
		{
			// Returns null when the prototype defines no subkeys, so such a dictionary key starts
			// with a null Value.
			if (Prototype.Subkeys == null) return null;
			return InstantiateDictionarySubkeys(valueDictionary,
				Prototype.Subkeys,
				this);
		}

		public static Dictionary<string, object> InstantiateDictionarySubkeys(Dictionary<string, object> valueDictionary, List<PFMKeyPrototype> subkeyPrototypes, PreferenceKey parentPreferenceKey)
		{
			Dictionary<string, object> instantiatedSubkeys = new Dictionary<string, object>();

			// Subkeys

			PFMKeyPrototype subkeyRepresentingCustomDictionaryValue = null;

			foreach (var subkeyPrototype in subkeyPrototypes)
			{
				// Subkey prototypes with a null name are ignored.
				var subkeyName = subkeyPrototype.Name;
				if (subkeyName == null)
					continue;

				object subkeyInstance = null;

				// TryGetValue puts the raw input into subkeyInstance, which is then coerced by the
				// value constructor. A named prototype with no matching entry still gets an empty
				// key, so it also counts as consumed in the custom pass below.
				if (valueDictionary != null && valueDictionary.TryGetValue(subkeyName, out subkeyInstance))
					subkeyInstance = new PreferenceKey(subkeyPrototype, subkeyInstance, parentPreferenceKey);
				else if (subkeyName == "{{value}}")
				{
					// "{{value}}" is kept as the template for custom entries, and "{{key}}" yields
					// no subkey.
					subkeyRepresentingCustomDictionaryValue = subkeyPrototype;
					continue;
				}
				else if (subkeyName == "{{key}}")
					continue;
				else
					subkeyInstance = new PreferenceKey(subkeyPrototype, parentPreferenceKey);

				instantiatedSubkeys[subkeyName] = subkeyInstance;
			}

			// If this is a custom dictionary, instantiate subkeys according to value

			if (subkeyRepresentingCustomDictionaryValue != null)
			{
				if (valueDictionary != null)
				{
					// Current value exists
					var unconsumedKeys = new HashSet<string>(valueDictionary.Keys).Except(new HashSet<string>(instantiatedSubkeys.Keys));
					
					foreach (var key in unconsumedKeys)
					{
						var value = valueDictionary.Get(key);
						if (value != null)
							instantiatedSubkeys[key] = new PreferenceKey(subkeyRepresentingCustomDictionaryValue, value, parentPreferenceKey);
					}
				}
			}

			// An empty result is returned as null rather than as an empty dictionary.
			if (instantiatedSubkeys.Count > 0)
				return instantiatedSubkeys;
			else
				return null;
		}

		private object InstantiateArraySubkeys(List<object> valueArray = null)
		{
			return InstantiateArraySubkeys(valueArray, this);
		}

		public static object InstantiateArraySubkeys(List<object> valueArray, PreferenceKey parent)
		{
			if (valueArray == null) return null;

			// Subkey prototypes come from the parent key, whose value is the array being built.
			var subkeyPrototypes = parent.Prototype.Subkeys;
			// Without subkey prototypes, the raw list is returned unchanged and remains a
			// List<object>.
			if (subkeyPrototypes == null) return valueArray;

			var instantiatedSubkeys = new BindingList<PreferenceKey>();

			// With a single prototype, every element is wrapped with it regardless of type.
			if (subkeyPrototypes.Count() == 1)
				foreach (var value in valueArray)
				{
					var item = new PreferenceKey(subkeyPrototypes[0], value, parent);
					instantiatedSubkeys.Add(item);
				}
			else if (subkeyPrototypes.Count() > 1)
			{
				// With several prototypes, each element goes to the first prototype that
				// ValueMatchesPrototype accepts; elements matching none are dropped.
				foreach (var value in valueArray)
					foreach (var subkeyPrototype in subkeyPrototypes)
						if (PFMKeyPrototype.ValueMatchesPrototype(value, subkeyPrototype))
						{
							var item = new PreferenceKey(subkeyPrototype, value, parent);
							instantiatedSubkeys.Add(item);
							break;
						}
			}
			else
				return valueArray; // Invalid state: array key should have subkey prototypes

			return instantiatedSubkeys;
		}

		// Dependency property change notification constants/handlers

		public static DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(object), typeof(PreferenceKey),
				new PropertyMetadata(OnPropertyChanged));
		/// <summary>
		/// Registered with type object; its callback makes the key reset IsWritingOut and Required.
		/// </summary>
		public static DependencyProperty ParentKeyProperty =
			DependencyProperty.Register("ParentKey", typeof(object), typeof(PreferenceKey),
				new PropertyMetadata(OnPropertyChanged));

		public static readonly DependencyProperty ExcludedHiddenByConditionalProperty =
			DependencyProperty.Register("ExcludedHiddenByConditional", typeof(bool), typeof(PreferenceKey),
				new PropertyMetadata(OnPropertyChanged));
		public static readonly DependencyProperty ExcludedDisabledByConditionalProperty =
			DependencyProperty.Register("ExcludedDisabledByConditional", typeof(bool), typeof(PreferenceKey),
				new PropertyMetadata(false, OnPropertyChanged));
		public static readonly DependencyProperty RequiredByConditionalProperty =
			DependencyProperty.Register("RequiredByConditional", typeof(bool), typeof(PreferenceKey),
				new PropertyMetadata(false, OnPropertyChanged));
		public static readonly DependencyProperty IsWritingOutProperty =
			DependencyProperty.Register("IsWritingOut", typeof(bool), typeof(PreferenceKey),
				new PropertyMetadata(false, OnPropertyChanged));

		public static readonly DependencyProperty RequiredProperty =
			DependencyProperty.Register("Required", typeof(bool), typeof(PreferenceKey),
				new PropertyMetadata(false, OnPropertyChanged));

		/// <summary>
		/// Central handler for every dependency property of this class; it dispatches on
		/// args.Property.
		/// </summary>
		public static void OnPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			var ownerKey = o as PreferenceKey;
			if (ownerKey == null) return;

			if (args.Property == ValueProperty)
			{
				// "Value" property

				ownerKey.ResetIsWritingOut();

				// Only the "Value" name is raised here; IsWritingOut raises its own name in its
				// branch when it changes.
				ownerKey.PropertyChanged?.Invoke(ownerKey, new PropertyChangedEventArgs("Value"));

				// Do some weak propogation of property change notifications
				if (ownerKey.ParentKey is PreferenceKey parentKey)
					OnPropertyChanged(parentKey, args);

				// Handle collection (array) changes

				if (ownerKey.Prototype.Kind == PFMKeyPrototype.Kinds.array && ownerKey.Value is BindingList<PreferenceKey> array)
					if (args.OldValue == null && args.NewValue == ownerKey.Value)
						array.ListChanged += ownerKey.HandleListChanges; // Value being set during initializer
			}
			else if (args.Property == ExcludedHiddenByConditionalProperty)
			{
				// The event fires first, then dictionary children re-evaluate so they inherit the
				// new state, then "Excluded" is raised.
				ownerKey.ExcludedHiddenByConditionalChanged?.Invoke();
				ownerKey.BequeathConditionalEvaluation();
				ownerKey.PropertyChanged?.Invoke(ownerKey, new PropertyChangedEventArgs("Excluded"));

				// An excluded key never writes out, so the flag is recomputed after every
				// exclusion change.
				ownerKey.ResetIsWritingOut();
			}
			else if (args.Property == ExcludedDisabledByConditionalProperty)
			{
				ownerKey.BequeathConditionalEvaluation();
				ownerKey.PropertyChanged?.Invoke(ownerKey, new PropertyChangedEventArgs("Excluded"));

				ownerKey.ResetIsWritingOut();
			}
			else if (args.Property == RequiredByConditionalProperty)
			{
				// ResetRequirement combines this flag with the prototype and the parent's state.
				ownerKey.ResetRequirement();
			}
			else if (args.Property == RequiredProperty)
			{
				if (ownerKey.Prototype.Kind == PFMKeyPrototype.Kinds.dictionary || ownerKey.Prototype.Kind == PFMKeyPrototype.Kinds.array)
				{
					// Each child's requirement reads this key's Required, so container children
					// are reset first.
					var subkeys = ownerKey.GetOptionalSubkeys();
					if (subkeys != null)
						foreach (var subkey in subkeys)
							subkey.ResetRequirement();
				}

				ownerKey.RequiredChanged?.Invoke();
			}
			else if (args.Property == IsWritingOutProperty)
			{
				if (args.NewValue != args.OldValue)
				{
					ownerKey.PropertyChanged?.Invoke(ownerKey, new PropertyChangedEventArgs("IsWritingOut"));

					// Child requirement reads the parent's IsWritingOut, so dictionary children
					// reset theirs.
					if (ownerKey.Prototype.Kind == PFMKeyPrototype.Kinds.dictionary && ownerKey.Value is Dictionary<string, object> dictionary)
						foreach (var subkey in dictionary.Values.OfType<PreferenceKey>())
							subkey.ResetRequirement();

					// A non-custom dictionary parent writes out only if some child does, so the
					// parent recomputes its flag.
					if (ownerKey.ParentKey is PreferenceKey parentKey)
						parentKey.ResetIsWritingOut();
				}
			}
			else if (args.Property == ParentKeyProperty)
			{
				// Moved into a new subkey list
				ownerKey.ResetIsWritingOut();
				ownerKey.ResetRequirement();
			}
		}

		public void HandleListChanges(object sender, ListChangedEventArgs e)
		{
			// Update the key for PropertyChanged to the array, which technically changed because an item inside changed

			var boundList = sender as BindingList<PreferenceKey>;
			if (boundList == null) return;

			// Only item additions, deletions and moves count; ItemChanged and a full Reset are
			// ignored.
			var listChangeTypes = new ListChangedType[] { ListChangedType.ItemAdded, ListChangedType.ItemDeleted, ListChangedType.ItemMoved, ListChangedType.ItemDeleted };
			if (listChangeTypes.Contains(e.ListChangedType))
				OnPropertyChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, Value, Value));
		}

		// Value coercion

		public void SetNonNilEmptyValue()
		{
			// Only data, string, array and dictionary kinds receive an empty non-null value; other
			// kinds are left unchanged, matching CanSetNonNilEmptyValue.
			switch (Prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.data:
					Value = new byte[0];
					break;
				case PFMKeyPrototype.Kinds.@string:
					Value = "";
					break;
				case PFMKeyPrototype.Kinds.array:
					Value = new BindingList<PreferenceKey>();
					break;
				case PFMKeyPrototype.Kinds.dictionary:
					Value = new Dictionary<string, object>();
					break;
			}
		}
		public bool CanSetNonNilEmptyValue()
		{
			switch (Prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.data:
				case PFMKeyPrototype.Kinds.@string:
				case PFMKeyPrototype.Kinds.array:
				case PFMKeyPrototype.Kinds.dictionary:
					return true;
				default: return false;
			}
		}

		public void SetDefaultValue(bool onlyOnRequired = false)
		{
			switch (Prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.array:
					// Containers apply defaults to their children only. An array whose Value is a
					// raw List<object> is left untouched.
					if (Value is BindingList<PreferenceKey> array)
						foreach (var item in array)
							if (item is PreferenceKey key)
								key.SetDefaultValue(onlyOnRequired);
					break;
				case PFMKeyPrototype.Kinds.dictionary:
					if (Value is Dictionary<string, object> dictionary)
						foreach (var subkey in dictionary.Values)
							if (subkey is PreferenceKey key)
								key.SetDefaultValue(onlyOnRequired);
					break;
				default:
					var defaultValue = Prototype.DefaultValue;
					// A leaf takes its default when one exists and either onlyOnRequired is false
					// or RequirementType is Fixed. For example, a required leaf under an optional
					// parent is Conditional and is skipped when onlyOnRequired is true.
					if (defaultValue != null)
						if (!onlyOnRequired || RequirementType == RequirementTypes.Fixed)
							Value = defaultValue;
					break;
			}
		}
		public bool CanSetDefaultValue()
		{
			// Checks only this key's own prototype default, not those of any children.
			return Prototype.DefaultValue != null;
		}
		public bool IsSetToDefaultValue()
		{
			// Each case matches only when both the default and the value have the kind's type and
			// are equal; integers are compared as Int64. Dictionary and array kinds never count as
			// default.
			switch (Prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.@string when Prototype.DefaultValue is string defaultString && defaultString == Value as string:
				case PFMKeyPrototype.Kinds.data when Prototype.DefaultValue is byte[] defaultData && defaultData == Value as byte[]:
				case PFMKeyPrototype.Kinds.integer when Prototype.DefaultValue.TryGetInt64(out long j) && Value.TryGetInt64(out long v) && j == v:
				case PFMKeyPrototype.Kinds.real when Prototype.DefaultValue is double defaultReal && Value is double valueReal && defaultReal == valueReal:
				case PFMKeyPrototype.Kinds.boolean when Prototype.DefaultValue is bool defaultBool && Value is bool valueBool && defaultBool == valueBool:
				case PFMKeyPrototype.Kinds.date when Prototype.DefaultValue is System.DateTime defaultDate && Value is System.DateTime valueDate && defaultDate == valueDate:
					return true;
			}
			return false;
		}

		public void ResetIsWritingOut()
		{
			// Value must not be nil
			if (Value == null)
			{
				IsWritingOut = false;
				return;
			}

			// The key must not be excluded nor be labelled as a ghost
			if (Excluded || Prototype.Ghost)
			{
				IsWritingOut = false;
				return;
			}

			// dictionaries representing non-custom dictionaries that have no writing-out subkeys shouldn't write out
			if (Prototype.Kind == PFMKeyPrototype.Kinds.dictionary)
			{
				// A custom dictionary writes out whenever it is non-null and not excluded, even
				// when it is empty.
				if (Prototype.RepresentsCustomDictionary)
				{
					IsWritingOut = true;
					return;
				}
				else
				{
					// A null result means Value is not a dictionary, so nothing can write out.
					var subkeys = GetOptionalSubkeys();
					if (subkeys == null)
					{
						IsWritingOut = false;
						return;
					}

					var hasWritingOutSubkeys = false;
					foreach (var subkey in subkeys)
						if (subkey.IsWritingOut)
						{
							hasWritingOutSubkeys = true;
							break;
						}

					if (!hasWritingOutSubkeys)
					{
						IsWritingOut = false;
						return;
					}
				}
			}

			// Arrays and leaf kinds reach here whenever non-null, not excluded and not ghost,
			// including when empty.
			IsWritingOut = true;
		}

		public void ResetRequirement()
		{
			// Required if the prototype says so or a RequireIfTrue conditional holds.
			var required = Prototype.Required || RequiredByConditional;

			var parent = ParentKey;
			// A parent that neither writes out nor is required suppresses the requirement. For
			// example, a child with Prototype.Required under an optional empty dictionary ends up
			// with Required false.
			if (parent != null && !parent.IsWritingOut && !parent.Required)
				required = false;

			Required = required;
		}

		// Serialization

		public object SerializableValues()
		{
			// Null, excluded and ghost keys yield null, which makes container callers drop them.
			var value = Value;
			if (value == null) return null;

			if (Excluded) return null;

			if (Prototype.Ghost) return null;

			switch (Prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.array:

					// Arrays may have subkeys if they were imported from a plist and they were not recognized as part of an import
					if (value is BindingList<PreferenceKey> array)
					{
						// Children that serialize to null are dropped, so the list may be shorter
						// than the bound list.
						var serializableArray = new List<object>();
						foreach (PreferenceKey subkey in array)
						{
							var subkeySerializableValues = subkey.SerializableValues();
							if (subkeySerializableValues != null)
								serializableArray.Add(subkeySerializableValues);
						}
						return serializableArray;
					}
					else if ((Prototype.Subkeys?.Count() ?? 0) == 0 && value is List<object> jsonArray)
						// Leave alone
						return jsonArray;
					else
						return null;

				case PFMKeyPrototype.Kinds.dictionary:

					if (value is Dictionary<string, object> dictionary)
					{
						// Only dictionaries whose every entry is a PreferenceKey are serialized
						// child by child; an empty dictionary also passes this test. Mixed or raw
						// dictionaries are returned as they are.
						if (dictionary.All(item => item.Value as PreferenceKey != null))
						{
							var dictionaryWithPreferenceKeys = dictionary.CompactMapValues(pair => pair.Value as PreferenceKey);
							var serializableDictionary = new Dictionary<string, object>();
							foreach (var pair in dictionaryWithPreferenceKeys)
							{
								var entrySerializableValue = pair.Value.SerializableValues();
								if (entrySerializableValue != null)
									serializableDictionary.Add(pair.Key, entrySerializableValue);
							}
							// Unless this dictionary should be written out even if empty, return nil (which may remove it from the parent dictionary) if it's empty
							if (serializableDictionary.Count() > 0 || Prototype.WriteEmpty == true)
								return serializableDictionary;
							else
								return null;
						}
					}
					// Leave as is otherwise
					return Value;

				// Scalar kinds are returned as stored.
				default: return value;
			}
		}

		// Conditionals

		public void SetUpConditional(NORSANEX.Manifests.Conditional conditionalPrototype, Dictionary<string, PreferenceKey> targetMap)
		{
			var conditional = Conditional.NewConditional(conditionalPrototype, this, targetMap);
			// Conditional.NewConditional can return null, in which case nothing is attached.
			if (conditional == null)
				return;

			if (Conditionals == null)
				Conditionals = new List<Conditional>();

			Conditionals.Add(conditional);

			// The conditional is evaluated right after it is attached, before the method returns.
			conditional.Evaluate();
		}

		public void ConditionalEvaluationDidChange()
		{
			// Each conditional counts only through its LastEvaluationResult.
			bool hidingExclusionEvaluatesTrue = false;
			bool disablingExclusionEvaluatesTrue = false;
			bool requiringConditionEvaluatesTrue = false;

			if (Conditionals != null)
				foreach (var conditional in Conditionals)
					if (conditional.LastEvaluationResult)
						switch (conditional.Prototype.Kind)
						{
							case NORSANEX.Manifests.Conditional.Kinds.RequireIfTrue:
								requiringConditionEvaluatesTrue = true;
								break;
							case NORSANEX.Manifests.Conditional.Kinds.ExclusionIfTrue:
								// An exclusion disables when ExclusionDisables is true; otherwise
								// it hides.
								if (conditional.Prototype.ExclusionDisables == true)
									disablingExclusionEvaluatesTrue = true;
								else
									hidingExclusionEvaluatesTrue = true;
								break;
						}

			if (ParentKey is PreferenceKey parentKey)
			{
				// Exclusion is inherited from the parent but requirement is not. For example, a
				// child of a hidden parent with its own disabling exclusion ends up both hidden
				// and disabled.
				hidingExclusionEvaluatesTrue = hidingExclusionEvaluatesTrue || parentKey.ExcludedHiddenByConditional;
				disablingExclusionEvaluatesTrue = disablingExclusionEvaluatesTrue || parentKey.ExcludedDisabledByConditional;
			}

			if (hidingExclusionEvaluatesTrue && AllExclusionsShouldDisable)
			{
				disablingExclusionEvaluatesTrue = true;
				hidingExclusionEvaluatesTrue = false;
			}

			// Each assignment runs OnPropertyChanged, which cascades to dictionary children and
			// resets writing-out and requirement.
			ExcludedHiddenByConditional = hidingExclusionEvaluatesTrue;
			ExcludedDisabledByConditional = disablingExclusionEvaluatesTrue;
			RequiredByConditional = requiringConditionEvaluatesTrue;
		}

		private void BequeathConditionalEvaluation()
		{
			// Only dictionary children are re-evaluated; items of an array key do not inherit from
			// it here.
			if (Prototype.Kind == PFMKeyPrototype.Kinds.dictionary)
				if (Value is Dictionary<string, object> children)
					foreach (var child in children.Values.OfType<PreferenceKey>())
						child.ConditionalEvaluationDidChange();
		}

		// Interface (view) convenience

		public List<PreferenceKey> GetKeysOrSurfacedSubkeys()
		{
			// A key that is not a conventional dictionary returns itself. Otherwise its children
			// are flattened recursively in prototype order, the dictionary key itself is left out,
			// and entries without a named prototype are skipped.
			var returnValue = new List<PreferenceKey>();

			if (!Prototype.RepresentsConventionalDictionary)
				return new List<PreferenceKey>(new[] { this });

			if (Prototype.Kind == PFMKeyPrototype.Kinds.dictionary)
				if (Value is Dictionary<string, object> dictionaryValue)
					if (Prototype.Subkeys != null)
						foreach (var subkeyPrototype in Prototype.Subkeys)
							if (subkeyPrototype.Name is string subkeyKey)
								if (dictionaryValue.TryGetValue(subkeyKey, out object subkeyInstance))
									if (subkeyInstance is PreferenceKey subsubkey)
										returnValue.AddRange(subsubkey.GetKeysOrSurfacedSubkeys());

			return returnValue;
		}

		private IEnumerable<PreferenceKey> GetOptionalSubkeys()
		{
			var value = Value;

			if (Prototype.Kind == PFMKeyPrototype.Kinds.dictionary)
			{
				// For a dictionary, a snapshot list of the PreferenceKey values is returned.
				if (!(value is Dictionary<string, object> dictionary))
					return null;
				return dictionary.Values.OfType<PreferenceKey>().ToList();
			}
			else
				return value as BindingList<PreferenceKey>;
		}

		// Menu Items

		public enum ExportAsPlistResult
		{
			/// <summary>
			/// Results reported by ExportAsPlist.
			/// </summary>
			Success,
			FailureKeyHasNoValueSet,
			FailureKeyIsUnsupportedKind,
			FailureKeyIsUnserializeable
		}
		public ExportAsPlistResult ExportAsPlist(ref byte[] plistBytes)
		{
			// The same exclusion and ghost rules as SerializableValues apply, so an excluded key
			// reports that no value is set.
			object serializableValue = SerializableValues();

			if (serializableValue == null) return ExportAsPlistResult.FailureKeyHasNoValueSet;

			object maybeWrappablePlistObject;

			// Only dictionary or list values can be exported; scalar kinds are rejected.
			if (serializableValue is Dictionary<string, object>)
				maybeWrappablePlistObject = serializableValue;
			else if (serializableValue is IEnumerable<object>)
				maybeWrappablePlistObject = SerializableValues();
			else
				return ExportAsPlistResult.FailureKeyIsUnsupportedKind;

			// NSObject.Wrap and ToXmlPropertyList come from Claunia.PropertyList; a null XML
			// string counts as unserializable.
			var wrappedObject = NSObject.Wrap(maybeWrappablePlistObject);
			string encodingAttempt1 = wrappedObject.ToXmlPropertyList();
			if (encodingAttempt1 == null) return ExportAsPlistResult.FailureKeyIsUnserializeable;
			var utf8Encoder = System.Text.Encoding.UTF8;
			try
			{
				// plistBytes is written only on success and left untouched on every failure path.
				plistBytes = utf8Encoder.GetBytes(encodingAttempt1);
			}
			catch 
			{
				return ExportAsPlistResult.FailureKeyIsUnserializeable;
			}
			return ExportAsPlistResult.Success;
		}

		public void RandomizePayloadIdentifier()
		{
			// A string default acts as a prefix: a default of "a.b" gives "a.b." followed by a new
			// GUID in its hyphenated form.
			var prepend = Prototype.DefaultValue as string;
			if (prepend != null)
				Value = prepend + "." + Guid.NewGuid().ToString();
			else
				Value = Guid.NewGuid().ToString();
		}

		public PreferenceKey Duplicate()
		{
			// Makes a deep copy by round-tripping through an XML plist, so the copy is rebuilt
			// from plain values by the value constructor. Conditionals are not carried over.
			var serializableValue = SerializableValues();
			if (serializableValue == null)
				return new PreferenceKey(Prototype, ParentKey, ParentPayload);

			var wrappedObject = NSObject.Wrap(serializableValue);
			var plistXml = wrappedObject.ToXmlPropertyList();
			object clone = null;
			if (plistXml != null)
				clone = PropertyListParser.Parse(System.Text.Encoding.UTF8.GetBytes(plistXml))?.ToObject();
			// Returns null if the plist could not be produced or parsed.
			if (clone == null)
				return null;

			// The new key points at the same parent and payload but is not inserted into the
			// parent's value.
			return new PreferenceKey(Prototype, clone, ParentKey, ParentPayload);
		}

		public void SetDictionaryValueValue(object value, string key)
		{
			if (Prototype.Kind != PFMKeyPrototype.Kinds.dictionary) return;
			if (!(Value is Dictionary<string, object> dictionary)) return;
			// A null value removes the entry; otherwise Dictionary.Add throws if the key already
			// exists.
			if (value == null)
				dictionary.Remove(key);
			else
				dictionary.Add(key, value);
			// The dictionary is mutated in place, so the dependency property callback does not
			// run; only this event is raised.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
		}

		public PreferenceKey GetPreferenceKeyByPath(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;

			// Path segments are joined by ".Value."; for example "A.Value.B" finds child A, then
			// A's child B.
			const string valuesNotation = ".Value.";
			var separatorIndex = path.IndexOf(valuesNotation);
			// A path that starts with the separator has no first key and returns null.
			if (separatorIndex == 0) return null;

			var firstKey = separatorIndex == -1 ?
				path :
				path.Substring(0, separatorIndex);

			var ownValue = Value;
			if (!(ownValue is Dictionary<string, object> dictionary)) return null;
			// Each step requires this key's Value to be a dictionary whose entry is a
			// PreferenceKey; otherwise the lookup returns null.
			if (!dictionary.TryGetValue(firstKey, out object subValue)) return null;
			if (!(subValue is PreferenceKey preferenceKey)) return null;

			// Terminus case

			if (separatorIndex == -1)
				return preferenceKey;

			// Recursive case

			var remainder = path.Substring(separatorIndex + valuesNotation.Length);

			return preferenceKey.GetPreferenceKeyByPath(remainder);
		}

		public void LinkPayloadReferences(bool recursive = false)
		{
			// Only keys whose prototype has a PayloadReference get a helper; an existing helper is
			// re-notified as if Value changed.
			if (Prototype.PayloadReference != null)
			{
				var existingHelper = payloadReferenceHelper;
				if (existingHelper != null)
					existingHelper.ReferringKey_PropertyChanged(this, new PropertyChangedEventArgs("Value"));
				else
					payloadReferenceHelper = new PayloadReferenceHelper(this);

				// Recursion happens inside the PayloadReference check, so it descends only from
				// keys that have a reference themselves.
				if (recursive)
					foreach (var subkey in Subkeys)
						subkey.LinkPayloadReferences(recursive);
			}
		}

		List<PreferenceKey> Subkeys
		{
			get
			{
				List<PreferenceKey> subkeys;

				// For arrays only a List<object> value is inspected; a BindingList value falls
				// through to the empty list.
				if (Prototype.Kind == PFMKeyPrototype.Kinds.array && Value is List<object> array)
					subkeys = array.OfType<PreferenceKey>().ToList();
				else if (Prototype.Kind == PFMKeyPrototype.Kinds.dictionary && Value is Dictionary<string, object> dict)
					subkeys = dict.Values.OfType<PreferenceKey>().ToList();
				else
					subkeys = new List<PreferenceKey>();

				return subkeys;
			}
		}
	}
}
