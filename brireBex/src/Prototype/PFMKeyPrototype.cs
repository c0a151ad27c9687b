/*
 * Wraps a manifest key schema as a prototype that exposes the schema's fields with defaults filled
 * in, builds a tree of child prototypes from its subkeys, and checks whether runtime values fit
 * that tree. Instances come from NewPFMKeyPrototype, which returns null for schemas that fail its
 * checks; the private constructor then builds Subkeys recursively through
 * CreateKeyPrototypesArray, which drops those nulls. Dictionary classification and the supervision
 * label are computed lazily on first use, after Subkeys is set. ValueMatchesPrototype walks arrays
 * and dictionaries through the same subkey tree, and RepresentsCustomDictionary decides whether a
 * dictionary's keys are checked at all.
 */
using Functional;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using static NORSANEX.Manifests.KeySchema;


namespace brireBex.Prototype
{
    public class PFMKeyPrototype
    {
        /// <summary>
        /// Mirrors DataTypes one to one; the constructor maps each DataTypes member to the Kinds
        /// member of the same name.
        /// </summary>
        public enum Kinds
            {
            boolean, // I wish this could be bool
            integer,
            real,
            @string,
            data,
            date,
            array,
            dictionary
        }

        /// <summary>
        /// A dictionary whose subkey names are exactly these two, in any order, is treated as
        /// holding free-form keys and values.
        /// </summary>
        private static readonly HashSet<string> CustomDictionaryKeyNames = new HashSet<string> { "{{value}}", "{{key}}" };

        private enum RareProperty
        {
            PayloadReference,
            WriteEmpty,
        }

        /// <summary>
        /// Falls back to a title derived from Name when the schema has none, and is null when the
        /// schema has neither.
        /// </summary>
        public string Title => KeySchema.Title ?? (KeySchema.Name is string name ? Utilities.PFMKeyNameToTitle(name) : null);
        /// <summary>
        /// Copies each signature blob into a new array; null when the schema lists no signatures.
        /// </summary>
        public List<byte[]> AllowedDataSignatures => KeySchema.AllowedDataSignatures?.Select(blob => blob.ToArray()).ToList();
        public List<string> AllowedFileExtensions => KeySchema.AllowedFileExtensions?.ToList();
        public List<NORSANEX.Manifests.Conditional> ConditionalPrototypes => KeySchema.Conditionals?.ToList();
        public string ControlType => KeySchema.ControlType;
        public object DefaultValue => KeySchema.DefaultValue;
        public string DescriptionLine { get { return KeySchema.Description; } }
        public Uri DocumentationUri => KeySchema.DocumentationUri;
        public string Format => KeySchema.Format;
        /// <summary>
        /// A missing Ghost flag counts as false, while missing UserVisible and UserEditable flags
        /// below count as true.
        /// </summary>
        public bool Ghost => KeySchema.Ghost ?? false;
        public long IndentationLevel => KeySchema.IndentationLevel ?? default;
        public string Name => KeySchema.Name;
        public string Note => KeySchema.Note;
        public List<string> PayloadReference => KeySchema.PayloadReference?.ToList();
        public IReadOnlyDictionary<string, object> PrettyRangeList => (ImmutableDictionary<string, object>)KeySchema.PrettyRangeList;
        public object RangeMax => KeySchema.RangeMax;
        public object RangeMin => KeySchema.RangeMin;
        public List<object> RangeList => KeySchema.RangeList?.ToList();
        public long? RepetitionMax => KeySchema.RepetitionMax;
        public long? RepetitionMin => KeySchema.RepetitionMin;
        public long? SortingIndex => KeySchema.SortingIndex;
        public List<object> Suggestions => KeySchema.Suggestions?.ToList();
        public NORSANEX.Manifests.SupportedOSes SupportedOSes => KeySchema.SupportedOSes;
        public string TypeAdapter => KeySchema.TypeAdapter;
        public bool UserVisible => KeySchema.UserVisible == null ? true : KeySchema.UserVisible.Value;
        public bool UserEditable => KeySchema.UserEditable == null ? true : KeySchema.UserEditable.Value;
        /// <summary>
        /// Reads .Value directly; the factory refuses schemas without a DataType, which is what
        /// this relies on.
        /// </summary>
        public DataTypes DataType => KeySchema.DataType.Value;
        public string ValuePlaceholder => KeySchema.ValuePlaceholder;
        public bool Required => KeySchema.Required ?? false;
        /// <summary>
        /// Stays nullable so an unset flag can be told apart from an explicit false.
        /// </summary>
        public bool? WriteEmpty => KeySchema.WriteEmpty;

        [Obsolete("Kind is deprecated, please use ValueType instead.")]
        public Kinds Kind { get; private set; }
        /// <summary>
        /// Left null rather than empty when the schema has no subkeys or none of them survive the
        /// factory, so callers test for null.
        /// </summary>
        public List<PFMKeyPrototype> Subkeys { get; private set; }
        public int? DisplayGroupIndex { get; set; }
        public Lazy<string> SupervisionRequiredString { get; }
        public NORSANEX.Manifests.KeySchema KeySchema { get; private set; }
        /// <summary>
        /// The first read runs GetRepresentedDictionary and caches its result for all later reads.
        /// </summary>
        public bool RepresentsConventionalDictionary => representedDictionary.Value == RepresentableDictionary.ConventionalDictionary;
        public bool RepresentsCustomDictionary => representedDictionary.Value == RepresentableDictionary.CustomDictionary;
        private Lazy<RepresentableDictionary> representedDictionary;
        private PFMKeyPrototype(
            NORSANEX.Manifests.KeySchema keySchema,
            DataTypes dataType)
        {
            KeySchema = keySchema;
            // Any DataTypes value outside the eight listed throws ArgumentOutOfRangeException.
            Kind = dataType switch
            {
                DataTypes.boolean => Kinds.boolean,
                DataTypes.data => Kinds.data,
                DataTypes.date => Kinds.date,
                DataTypes.@dictionary => Kinds.dictionary,
                DataTypes.@integer => Kinds.integer,
                DataTypes.@real => Kinds.real,
                DataTypes.@string => Kinds.@string,
                DataTypes.array => Kinds.array,
                _ => throw new ArgumentOutOfRangeException()
            };
            if (keySchema.Subkeys is { } subkeys)
            {
                // Children of an array are built with asArraySubkey set, so nameless item schemas
                // are kept; nameless children of other types are dropped.
                var keyPrototypesArray = CreateKeyPrototypesArray(subkeys, keySchema.DataType == DataTypes.array);
                if (keyPrototypesArray != null && keyPrototypesArray.Count > 0)
                {
                    Subkeys = keyPrototypesArray;
                }
            }
            // Deferred so that classification reads Subkeys only after the constructor has
            // assigned it.
            representedDictionary = new Lazy<RepresentableDictionary>(() => GetRepresentedDictionary());
            // Yields null when there is no SupportedOSes or when supervision is allowed or
            // unrecognised; otherwise yields the required label, followed for some-models by the
            // "on" label and the model display names joined with "and". Models without a display
            // name are dropped by OfType<string>.
            SupervisionRequiredString = new Lazy<string>(() =>
            {
                var supportedOSes = SupportedOSes;
                if (supportedOSes == null) { return null; }
                return supportedOSes.SupervisionRequirement switch
                {
                    NORSANEX.Manifests.SupportedOSes.SupervisionRequirements.allowed => null,
                    NORSANEX.Manifests.SupportedOSes.SupervisionRequirements.required => Properties.MainStrings.SupervisionRequired_KeyPrototype_Label,
                    NORSANEX.Manifests.SupportedOSes.SupervisionRequirements.requiredOnSomeModels => $"{Properties.MainStrings.SupervisionRequired_KeyPrototype_Label} {Properties.MainStrings.SupervisionRequiredOn_KeyPrototype_Label} {Utilities.GetOxfordCommaString(supportedOSes.ModelsRequiringSupervision.Select(model => Helpers.SupportedOSesDisplay.DisplayName(model)).OfType<string>().ToList(), "and")}",
                    _ => null,
                };
            });
        }

        /// <summary>
        /// Returns null when the schema has no DataType, or when it has no Name and is not an array
        /// item.
        /// </summary>
        public static PFMKeyPrototype NewPFMKeyPrototype(NORSANEX.Manifests.KeySchema keySchema, bool asArraySubkey = false)
        {
            if (keySchema.DataType is not { } dataType
                || keySchema.Name is null && !asArraySubkey) { return null; }
            return new PFMKeyPrototype(keySchema, dataType);
        }

        /// <summary>
        /// Collects three flat lists in depth-first order, starting with this key and then each
        /// subkey. It returns null when Name is null, so nameless array items contribute nothing.
        /// Descriptions are added only when present, so the three lists can differ in length.
        /// Subkeys of a custom dictionary are skipped because they are placeholders rather than
        /// real keys.
        /// </summary>
        public Tuple<List<string>, List<string>, List<string>> AllKeyNamesAndTitles()
        {
            if (Name == null) { return null; }
            var allKeyNames = new List<string> { Name };
            var allKeyTitles = new List<string>();
            var allDescriptionLines = new List<string>();
            // The second list is filled from Name, so it mirrors the names rather than the Title
            // property.
            if (Name is string nameString) { allKeyTitles.Add(nameString); }
            if (DescriptionLine is string descriptionString) { allDescriptionLines.Add(descriptionString); }
            if (Subkeys is not null
                && !RepresentsCustomDictionary)
            {
                foreach (var subkey in Subkeys)
                {
                    var subkeyTuple = subkey.AllKeyNamesAndTitles();
                    if (subkeyTuple is { } tuple)
                    {
                        allKeyNames.AddRange(tuple.Item1);
                        allKeyTitles.AddRange(tuple.Item2);
                        allDescriptionLines.AddRange(tuple.Item3);
                    }
                }
            }
            return new Tuple<List<string>, List<string>, List<string>>(allKeyNames, allKeyTitles, allDescriptionLines);
        }

        /// <summary>
        /// Keeps the input order and removes the nulls that NewPFMKeyPrototype returns for rejected
        /// schemas.
        /// </summary>
        public static List<PFMKeyPrototype> CreateKeyPrototypesArray(IEnumerable<NORSANEX.Manifests.KeySchema> keyArray, bool areArraySubkeys = false) => keyArray.Select(keySchema => NewPFMKeyPrototype(keySchema, asArraySubkey: areArraySubkeys)).OfType<PFMKeyPrototype>().ToList();

        private enum RepresentableDictionary
        {
            NotADictionary,
            ConventionalDictionary, // Documented keys, "key" + "value"
            CustomDictionary // Undocumented custom keys & values
        }

        /// <summary>
        /// Classifies a dictionary by its subkeys. No subkeys gives Custom. Exactly two subkeys
        /// named {{key}} and {{value}} also give Custom. Any other count, such as three subkeys,
        /// gives Conventional. Two subkeys named "a" and "b" also give Conventional.
        /// </summary>
        private RepresentableDictionary GetRepresentedDictionary()
        {
            if (DataType != DataTypes.@dictionary) { return RepresentableDictionary.NotADictionary; }
            if (Subkeys is not { } subkeys
                || subkeys.Count() == 0)
            {
                return RepresentableDictionary.CustomDictionary;
            }
            else if (subkeys.Count() != 2)
            {
                return RepresentableDictionary.ConventionalDictionary;
            }
            var subkeyNamesSet = new HashSet<string>(subkeys.CompactMap(subkey => subkey.Name));
            if (CustomDictionaryKeyNames.SetEquals(subkeyNamesSet)) { return RepresentableDictionary.CustomDictionary; }
            return RepresentableDictionary.ConventionalDictionary;
        }

        /// <summary>
        /// Type checks are exact: an integer value must be boxed as long and a real as double, so
        /// an int or float fails the check.
        /// </summary>
        public static bool ValueMatchesPrototype(object value, PFMKeyPrototype prototype) => prototype.DataType switch
        {
            DataTypes.boolean => value is bool,
            DataTypes.integer => value is long,
            DataTypes.real => value is double,
            DataTypes.@string => value is string,
            DataTypes.data => value is byte[],
            DataTypes.date => value is DateTime,
            DataTypes.array => valueMatchesArrayPrototype(value, prototype),
            DataTypes.dictionary => valueMatchesDictionaryPrototype(value, prototype),
            _ => false
        };

        /// <summary>
        /// Requires a List&lt;object&gt;. When the prototype has no subkeys, any list passes.
        /// Otherwise each element must match at least one subkey prototype, tried in order. An
        /// empty list always passes.
        /// </summary>
        private static bool valueMatchesArrayPrototype(object value, PFMKeyPrototype arrayPrototype)
        {
            if (value is not List<object> valueList) { return false; }
            if (arrayPrototype.Subkeys is not { } subkeys) { return true; }
            if (subkeys.Count == 0) { return true; }
            foreach (object subvalue in valueList)
            {
                PFMKeyPrototype intendedSubkey = null;
                foreach (PFMKeyPrototype prototype in subkeys)
                {
                    if (ValueMatchesPrototype(subvalue, prototype))
                    {
                        intendedSubkey = prototype;
                        break;
                    }
                }
                if (intendedSubkey == null) { return false; }
            }
            return true;
        }

        private static bool valueMatchesDictionaryPrototype(object value, PFMKeyPrototype dictionaryPrototype)
        {
            // Only a Dictionary<string, object> qualifies; other dictionary types fail here.
            if (value is not Dictionary<string, object> valueDictionary) { return false; }
            // Custom dictionaries accept any keys and values, so their contents are not inspected.
            if (dictionaryPrototype.RepresentsCustomDictionary) { return true; }
            if (dictionaryPrototype.Subkeys is not { } subkeys) { return false; }
            // Each entry's key must name a subkey, and its value must match that subkey. Subkeys
            // absent from the value are not reported, and an empty dictionary passes.
            foreach (var subValuePair in valueDictionary)
            {
                // When several subkeys share a name, the first one in Subkeys is the one used.
                var prototype = subkeys.FirstOrDefault(prototypeItem => prototypeItem.Name == subValuePair.Key);
                if (prototype == null) { return false; }
                if (!ValueMatchesPrototype(subValuePair.Value, prototype)) { return false; }
            }
            return true;
        }
    }
}
