/*
 * Checks one preference key and publishes a single error message for it, held in ProminentError.
 * Two kinds of error are tracked. ValueValidationError comes from checking the key's value against
 * its prototype: emptiness, length or number ranges, allowed lists, format, references and array
 * or dictionary items. SettingsValidationErrors come from checking the prototype's platform and
 * version support against the current ValidationSettings, and are only filled while the key is
 * writing out. Change events from the key and from the settings re-run the matching check. Each
 * check then re-derives ProminentError, which prefers the value error over the first settings
 * error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NORSANEX.Manifests;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.Properties;
using brireBex.Settings_Objects;

namespace brireBex.Helpers
{
    public class FieldValidator : System.ComponentModel.INotifyPropertyChanged
    {
        public PreferenceKey PreferenceKey { get; set; }
        /// <summary>
        /// Raises PropertyChanged only when the text actually changes, so bound views are not
        /// refreshed for repeated identical errors; null means there is nothing to show.
        /// </summary>
        public string ProminentError
        {
            get => prominentError;
            set
            {
                // EqualityComparer handles null on either side, so switching between null and a
                // message is also detected as a change.
                if (EqualityComparer<string>.Default.Equals(ProminentError, value)) { return; }
                prominentError = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ProminentError"));
            }
        }
        private string prominentError;
        private ValidationSettings validationSettings;
        /// <summary>
        /// Assigning new settings moves the change subscription from the old object to the new one
        /// but does not validate by itself; SettingsValidationErrors stay as they were until
        /// ValidateSettings next runs.
        /// </summary>
        public ValidationSettings ValidationSettings
        {
            get => validationSettings;
            set
            {
                // Returning early on the same instance avoids subscribing the handler twice, which
                // would run every settings validation twice per change.
                if (ValidationSettings == value) { return; }

                if (validationSettings != null) { validationSettings.PropertyChanged -= ValidationSettings_PropertyChanged; }
                validationSettings = value;
                if (value != null) { value.PropertyChanged += ValidationSettings_PropertyChanged; }
            }
        }
        /// <summary>
        /// Holds the first value error found by the static ValidateValue, or null when the value
        /// passes every check.
        /// </summary>
        public string ValueValidationError;
        /// <summary>
        /// Cleared and refilled in place by ValidateSettings, and cleared when the key stops
        /// writing out, so it is empty whenever IsWritingOut is false.
        /// </summary>
        public List<string> SettingsValidationErrors = new List<string>();
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subscribes to the key right away, so value edits are validated from construction on;
        /// ValidationSettings must be assigned separately before any settings errors can appear.
        /// </summary>
        public FieldValidator(PreferenceKey preferenceKey)
        {
            PreferenceKey = preferenceKey;
            preferenceKey.PropertyChanged += PreferenceKey_PropertyChanged;
            preferenceKey.RequiredChanged += PreferenceKey_RequiredChanged;
        }

        void PreferenceKey_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The pattern match gives a typed local for the IsWritingOut branch below; events from
            // senders that are not a PreferenceKey are ignored.
            if (!(sender is PreferenceKey preferenceKey)) { return; }

            // A value edit re-runs only the value checks; settings errors depend on the prototype
            // and settings, not on the value.
            if (e.PropertyName == "Value")
            {
                ValidateValue();
            }
            else if (e.PropertyName == "Excluded")
            {
                // When the key is not writing out, the message is simply cleared; otherwise it is
                // recomputed from the errors already stored.
                if (!PreferenceKey.IsWritingOut) { ProminentError = null; }
                else { ResetProminentError(); }
            }
            else if (e.PropertyName == "IsWritingOut")
            {
                // Turning writing out on computes the platform and version errors; turning it off
                // discards them and falls back to the value error alone.
                if (preferenceKey.IsWritingOut)
                {
                    ValidateSettings();
                }
                else
                {
                    SettingsValidationErrors.Clear();
                    ResetProminentError();
                }
            }
        }

        void PreferenceKey_RequiredChanged()
        {
            if (PreferenceKey.Required) { return; }
            ValidateValue();
        }

        /// <summary>
        /// Any settings property change, whatever its name, triggers a full settings re-validation.
        /// </summary>
        void ValidationSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ValidateSettings();
        }

        /// <summary>
        /// Runs the static check on the watched key and stores its result, touching ProminentError
        /// only when the error text differs from the stored one.
        /// </summary>
        public void ValidateValue()
        {
            var valueValidationError = ValidateValue(PreferenceKey);

            // String comparison with != is by content in C#, so re-running validation with the
            // same outcome leaves ProminentError and its listeners untouched.
            if (ValueValidationError != valueValidationError)
            {
                ValueValidationError = valueValidationError;
                ResetProminentError();
            }
        }

        /// <summary>
        /// Rebuilds SettingsValidationErrors from scratch and then re-derives ProminentError, which
        /// it does even when nothing is checked.
        /// </summary>
        public void ValidateSettings()
        {
            // Clearing first means that when the key is not writing out or no settings are set,
            // the list ends up empty instead of keeping older errors.
            SettingsValidationErrors.Clear();

            if (PreferenceKey.IsWritingOut && ValidationSettings != null)
            {
                var validationErrors = ValidateSettings(ValidationSettings, PreferenceKey);
                SettingsValidationErrors.AddRange(validationErrors);
            }

            ResetProminentError();
        }

        void ResetProminentError()
        {
            // A value error always wins over a settings error; with no value error, the first
            // settings error is shown, or null when the list is empty.
            ProminentError = ValueValidationError ?? SettingsValidationErrors.FirstOrDefault();
        }

        /// <summary>
        /// Detaches the value-change handler from the key when the validator is finalized.
        /// </summary>
        ~FieldValidator()
        {
            if (PreferenceKey != null) { PreferenceKey.PropertyChanged -= PreferenceKey_PropertyChanged; }
        }
        #region Static methods

        /// <summary>
        /// Returns the first rule the key's value breaks, as a localized message, or null when it
        /// passes; the checks run in order and stop at the first failure. Which checks run depends
        /// on the prototype's Kind, and each check is skipped when the value or the limit is not of
        /// the expected type.
        /// </summary>
        static string ValidateValue(PreferenceKey preferenceKey)
        {
            //1. If preferenceKey is required and the value is empty
            if (preferenceKey.Required && !preferenceKey.Excluded && (preferenceKey.IsValueNull || preferenceKey.Prototype.Kind != PFMKeyPrototype.Kinds.array && preferenceKey.IsValueEmpty))
            {
                // The condition reads as IsValueNull || (Kind != array && IsValueEmpty), because
                // && binds tighter than ||. A required, non-excluded key with a null value always
                // fails here, but an empty array only fails through its own size checks below.
                return MainStrings.FieldEmpty_ValidationError_Info;
            }

            //2. Check if their value complies with restrictions

            switch (preferenceKey.Prototype.Kind)
            {
                // String checks run only when the stored value really is a string; any other value
                // type falls through with no error.
                case PFMKeyPrototype.Kinds.@string:
                    switch(preferenceKey.Value)
                    {
                        case string stringValue:
                            // Example: RangeMin 3 and the value "ab" give length 2 < 3, so the
                            // below-minimum message is formatted with 2 and 3.
                            if (preferenceKey.Prototype.RangeMin.TryGetInt64(out long minLength))
                            {
                                if (stringValue.Length < minLength) { return string.Format(MainStrings.StringLengthBelowMinimum_ValidationError_Info, stringValue.Length, minLength); }
                            }
                            if (preferenceKey.Prototype.RangeMax.TryGetInt64(out long maxLength))
                            {
                                if (stringValue.Length > maxLength) { return string.Format(MainStrings.StringLengthAboveMaximum_ValidationError_Info, stringValue.Length, maxLength); }
                            }

                            // The allowed list holds objects; Contains compares with Equals, so a
                            // string entry matches by content.
                            if (preferenceKey.Prototype.RangeList is List<object> rangeList)
                            {
                                if (!rangeList.Contains(stringValue)) { return MainStrings.OutOfRange_ValidationError_Info; }
                            }

                            // The value is taken as the UUID of another payload in the same
                            // profile. The check only runs when the reference list is non-empty
                            // and the key's payload belongs to a profile.
                            if (preferenceKey.Prototype.PayloadReference is List<string> payloadReference)
                            {
                                if (preferenceKey.Value is string valueUUID)
                                {
                                    if (payloadReference.Count > 0)
                                    {
                                        if (preferenceKey.Payload?.Profile is Profile profile)
                                        {
                                            // Finds the configuration payload whose UUID key value
                                            // equals this string; the first match wins.
                                            var referredPayload = profile.ConfigurationPayloads.FirstOrDefault(payload => payload.GetUUIDKey()?.Value as string == valueUUID);
                                            if (referredPayload is Payload)
                                            {
                                                // A payload is found but its domain is not among the
                                                // allowed domains, so the message names the domain
                                                // it actually has.
                                                if (!payloadReference.Contains(referredPayload.DomainPrototype.DomainString))
                                                {
                                                    return string.Format(MainStrings.ReferredPayloadIncompatible_ValidationError_Info, referredPayload.DomainPrototype.DomainString);
                                                }
                                            }
                                            else { return MainStrings.NotReferringProfilePayload_ValidationError_Info; }
                                        }
                                    }
                                }
                            }

                            // A new Regex is built from the prototype's Format on every call.
                            // IsMatch succeeds if the pattern matches anywhere in the string,
                            // unless the pattern itself is anchored.
                            if (preferenceKey.Prototype.Format is string pattern && !string.IsNullOrEmpty(pattern) && !new Regex(pattern).IsMatch(stringValue))
                            {
                                return MainStrings.IncorrectFormat_ValidationError_Info;
                            }
                            break;
                    }
                    break;
                case PFMKeyPrototype.Kinds.integer:
                    // The integer branch converts the value through TryGetInt64 and skips every
                    // integer check when that conversion fails.
                    if (preferenceKey.Value.TryGetInt64(out long number))
                    {
                        if (preferenceKey.Prototype.RangeMin.TryGetInt64(out long min))
                        {
                            if (number < min) { return MainStrings.NumberBelowMinimum_ValidationError_Info; }
                        }
                        if (preferenceKey.Prototype.RangeMax.TryGetInt64(out long max))
                        {
                            if (number > max) { return MainStrings.NumberAboveMaximum_ValidationError_Info; }
                        }

                        if (preferenceKey.Prototype.RangeList is List<object> rangeList)
                        {
                            // Contains uses Equals against the boxed long value of the number.
                            if (!rangeList.Contains(number)) { return MainStrings.OutOfRange_ValidationError_Info; }
                        }
                    }
                    break;
                case PFMKeyPrototype.Kinds.real:
                    switch(preferenceKey.Value)
                    {
                        // Real limits apply only when RangeMin and RangeMax are themselves stored
                        // as doubles; a limit of any other type is ignored.
                        case double realValue:
                            switch (preferenceKey.Prototype.RangeMin)
                            {
                                case double min:
                                    if (realValue < min) { return MainStrings.NumberBelowMinimum_ValidationError_Info; }
                                    break;
                            }
                            switch (preferenceKey.Prototype.RangeMax)
                            {
                                case double max:
                                    if (realValue > max) { return MainStrings.NumberAboveMaximum_ValidationError_Info; }
                                    break;
                            }

                            if (preferenceKey.Prototype.RangeList is List<object> rangeList)
                            {
                                // A whole-number value may also match an int entry. For example,
                                // with 3.0 and a list holding the int 3, the first Contains fails
                                // but 3.0 % 1 == 0 and the list contains (int)3, so the value is
                                // accepted.
                                if (!rangeList.Contains(realValue) && !(realValue % 1 == 0 && rangeList.Contains((int)realValue)))
                                {
                                    return MainStrings.OutOfRange_ValidationError_Info;
                                }
                            }
                            break;
                    }
                    break;
                case PFMKeyPrototype.Kinds.data:
                    // Data limits are byte counts; Count() on the array gives its length.
                    if (preferenceKey.Value is byte[] dataValue)
                    {
                        if (preferenceKey.Prototype.RangeMin.TryGetInt64(out long min))
                        {
                            if (dataValue.Count() < min)
                            {
                                // Both the actual and the limiting size go through
                                // Utilities.BytesCountFormat before they are put into the message.
                                var formattedDataSize = Utilities.BytesCountFormat(dataValue.Count());
                                var formattedMinSize = Utilities.BytesCountFormat(min);
                                return string.Format(MainStrings.DataSizeBelowMinimum_ValidationError_Info, formattedDataSize, formattedMinSize);
                            }
                        }
                        if (preferenceKey.Prototype.RangeMax.TryGetInt64(out long max))
                        {
                            if (dataValue.Count() > max)
                            {
                                var formattedDataSize = Utilities.BytesCountFormat(dataValue.Count());
                                var formattedMaxSize = Utilities.BytesCountFormat(max);
                                return string.Format(MainStrings.DataSizeAboveMaximum_ValidationError_Info, formattedDataSize, formattedMaxSize);
                            }
                        }
                    }
                    break;
                case PFMKeyPrototype.Kinds.date:
                    switch (preferenceKey.Value)
                    {
                        // Date limits apply only when the bounds are DateTime values; otherwise
                        // the date passes unchecked.
                        case DateTime dateValue:
                            switch (preferenceKey.Prototype.RangeMin)
                            {
                                case DateTime min:
                                    if (dateValue < min) { return MainStrings.DateEarlierThanMinimum_ValidationError_Info; }
                                    break;
                            }
                            switch (preferenceKey.Prototype.RangeMax)
                            {
                                case DateTime max:
                                    if (dateValue > max) { return MainStrings.DateLaterThanMaximum_ValidationError_Info; }
                                    break;
                            }
                            break;
                    }
                    break;
                case PFMKeyPrototype.Kinds.array:
                    // Array checks run in this order: item count limits, then each item's own
                    // validity, then how many items each subkey prototype contributes.
                    if (preferenceKey.Value is System.ComponentModel.BindingList<PreferenceKey> arrayValue)
                    {
                        // Example: RangeMin 2 with one item gives 1 < 2, so the below-minimum
                        // message is formatted with the count 1 and the minimum 2.
                        if (preferenceKey.Prototype.RangeMin.TryGetInt64(out long min))
                        {
                            if (arrayValue.Count() < min)
                            {
                                return string.Format(MainStrings.ArraySizeBelowMinimum_ValidationError_Info, arrayValue.Count(), min);
                            }
                        }
                        if (preferenceKey.Prototype.RangeMax.TryGetInt64(out long max))
                        {
                            if (arrayValue.Count() > max)
                            {
                                return string.Format(MainStrings.ArraySizeAboveMaximum_ValidationError_Info, max, arrayValue.Count());
                            }
                        }

                        //Check if the item(s) are valid (recursion)
                        int invalidItems = 0;
                        // Each item is validated with this same method, so nested arrays and
                        // dictionaries are checked to any depth, but only the number of failing
                        // items is kept.
                        foreach (var item in arrayValue)
                        {
                            if (item is PreferenceKey valueSubkey)
                            {
                                if (ValidateValue(valueSubkey) != null)
                                {
                                    invalidItems++;
                                }
                            }
                        }

                        if (invalidItems > 0)
                        {
                            // For this control type, any failing item yields one fixed message
                            // instead of an item count.
                            if (preferenceKey.Prototype.ControlType == "x500-array") //special case
                            {
                                return MainStrings.X500NameInvalid_ValidationError_Info;
                            }
                            else
                            {
                                // More than one failing item gives a message that includes the
                                // count; exactly one gives the singular message.
                                if (invalidItems > 1) { return string.Format(MainStrings.ArrayItemsInvalid_ValidationError_Info, invalidItems); }
                                else { return MainStrings.ArrayItemInvalid_ValidationError_Info; }
                            }
                        }

                        //Check repetition
                        var subkeyPrototypes = preferenceKey.Prototype.Subkeys;
                        // The repetition rules only apply when the prototype defines subkey
                        // prototypes.
                        if (subkeyPrototypes is List<PFMKeyPrototype> && subkeyPrototypes.Count > 0)
                        {
                            var cumulativePreferenceKeyCount = 0;

                            foreach (var subkeyPrototype in subkeyPrototypes)
                            {
                                //Min check
                                long repetitionMin = 0;
                                // An explicit RepetitionMin takes precedence; without one, a
                                // required subkey prototype must appear at least once, and an
                                // optional one zero times.
                                if (subkeyPrototype.RepetitionMin is long repetitioMinValue) { repetitionMin = repetitioMinValue; }
                                else if (subkeyPrototype.Required) { repetitionMin = 1; }

                                // Items are grouped by comparing their Prototype with == against
                                // the subkey prototype.
                                var subkeysOfThisPrototype = arrayValue.OfType<PreferenceKey>().Where(subkey => subkey.Prototype == subkeyPrototype).ToList();

                                // Example: Required set, no RepetitionMin, and no items of that
                                // prototype gives 1 > 0, so the minimum-repetition message is
                                // returned.
                                if (repetitionMin > subkeysOfThisPrototype.Count)
                                {
                                    var subkeyPrototypeName = GetRepetitionInvalidTitleFragment(subkeyPrototypes.Count, subkeyPrototype);
                                    return string.Format(MainStrings.ArrayItemRepetitionMinInvalid_ValidationError_Info, repetitionMin.ToString(), subkeyPrototypeName);
                                }

                                //Max check
                                if (subkeyPrototype.RepetitionMax is long repetitionMax)
                                {
                                    if (repetitionMax < subkeysOfThisPrototype.Count)
                                    {
                                        // The name fragment is empty when there is only one subkey
                                        // prototype, so the message then does not name one.
                                        var subkeyPrototypeName = GetRepetitionInvalidTitleFragment(subkeyPrototypes.Count, subkeyPrototype);
                                        return string.Format(MainStrings.ArrayItemRepetitionMaxInvalid_ValidationError_Info, repetitionMax.ToString(), subkeyPrototypeName);
                                    }
                                }
                                // The running total counts every item that matched one of the
                                // subkey prototypes.
                                cumulativePreferenceKeyCount = cumulativePreferenceKeyCount + subkeysOfThisPrototype.Count;
                            }
                            // Any item whose prototype matches no subkey prototype leaves the
                            // total short of the array size. Example: prototypes A and B, with
                            // items A, A, B and one other, gives a total of 3 against 4 items, so
                            // this message is returned.
                            if (cumulativePreferenceKeyCount != arrayValue.Count())
                            {
                                return MainStrings.NonCustomArrayContainsCustomItems_ValidationError_Info;
                            }
                        }

                    }
                    break;
                case PFMKeyPrototype.Kinds.dictionary:
                    // Only values that are PreferenceKey instances are validated, recursively; any
                    // number of failing entries gives the same single message.
                    if (preferenceKey.Value is Dictionary<string, object> dictionaryValue)
                    {
                        int invalidItems = 0;
                        foreach (var item in dictionaryValue.Values.OfType<PreferenceKey>())
                        {
                            if (ValidateValue(item) != null) { invalidItems++; }
                        }
                        if (invalidItems > 0) { return MainStrings.DictionaryItemInvalid_ValidationError_Info; }
                    }
                    break;
                case PFMKeyPrototype.Kinds.boolean:
                    switch (preferenceKey.Value)
                    {
                        case bool boolValue:
                            if (preferenceKey.Prototype.RangeList is List<object> rangeList)
                            {
                                // Non-bool entries are dropped and duplicates removed, so the
                                // count below reflects the distinct allowed values.
                                var distinctRangeList = rangeList.OfType<bool>().Distinct().ToList();
                                if (!distinctRangeList.Contains(boolValue))
                                {
                                    // With a single allowed value, the message names that value as
                                    // "true" or "false".
                                    if (distinctRangeList.Count == 1)
                                    {
                                        return string.Format(MainStrings.OutOfRangeBoolean_ValidationError_Info, distinctRangeList.First() ? "true" : "false");
                                    }
                                    else
                                    {
                                        return MainStrings.OutOfRange_ValidationError_Info;
                                    }
                                }
                            }
                            break;

                    }

                    break;
            }
            // Null signals that no check failed, including for kinds with no branch in the switch.
            return null;
        }

        /// <summary>
        /// Produces the subkey-prototype name inserted into the repetition messages, or an empty
        /// string when the array has only one subkey prototype.
        /// </summary>
        static string GetRepetitionInvalidTitleFragment(int subkeyPrototypeCount, PFMKeyPrototype subkeyPrototype)
        {
            var subkeyPrototypeName = "";
            if (subkeyPrototypeCount > 1) //Split error messages
            {
                subkeyPrototypeName = subkeyPrototype.Title;
                // A prototype without a title falls back to a generic localized label, so the name
                // fragment is never empty when several prototypes exist.
                if (string.IsNullOrEmpty(subkeyPrototypeName)) { subkeyPrototypeName = MainStrings.ArrayItemRepetitionMultipleSubkeyPrototypes_ValidationError_Info; }

                // The trailing space lets the fragment sit directly before the following word in
                // the format string, and the empty case adds no extra space.
                subkeyPrototypeName = subkeyPrototypeName + " ";
            }

            return subkeyPrototypeName;
        }

        /// <summary>
        /// For each platform model that the settings target, the key is marked unsupported or its
        /// version history is checked by ValidateModel. All fragments are joined with "and" into
        /// one sentence that starts with ThePreference fragment. Supervision messages are added to
        /// the list separately, so they come before that sentence.
        /// </summary>
        static List<string> ValidateSettings(ValidationSettings settings, PreferenceKey preferenceKey)
        {
            // Returns "ahead of " when the two versions differ according to CompareVersionStrings,
            // or an empty string when they compare as the same. An empty result also suppresses
            // the target-version suffix below.
            string Precedifier(string lifeCycleVersion, string testedVersion)
            {
                if (Utilities.CompareVersionStrings(lifeCycleVersion, testedVersion) != Utilities.ComparisonResult.OrderedSame) { return "ahead of "; }
                return "";
            }

            var validationErrors = new List<string>();

            // Builds the version fragments for one model against the target minimum and maximum
            // versions. The has...Error flags stop later checks from adding overlapping fragments
            // for the same cause.
            List<string> ValidateModel(SupportedOSes.Models model, ValidationSettings internalSettings, PreferenceKey internalPreferenceKey)
            {
                string modelDisplayName = SupportedOSesDisplay.DisplayName(model);
                var modelValidationErrors = new List<string>();

                var targetMinimumVersion = settings.MinimumVersion(model);
                var targetMaximumVersion = settings.MaximumVersion(model);

                bool hasIntroducedError = false;
                bool hasDeprecatedError = false;
                bool hasIntroducedAfterMaximumError = false;
                bool hasRemovedError = false;

                // The maximum-version introduced check runs only when a maximum is set, and a hit
                // blocks most of the checks that follow.
                if (!string.IsNullOrEmpty(targetMaximumVersion))
                {
                    if (preferenceKey.Prototype.SupportedOSes?.IntroducedOn(model, targetMaximumVersion) ?? false)
                    {
                        if (preferenceKey.Prototype.SupportedOSes?[model]?.Introduced is string introducedVersion)
                        {
                            var errorFragment = string.Format(MainStrings.WasIntroducedInAfterMaximum_ValidationError_Fragment, modelDisplayName, introducedVersion, targetMaximumVersion);
                            modelValidationErrors.Add(errorFragment);
                            hasIntroducedAfterMaximumError = true;
                        }
                    }
                }
                if (!hasIntroducedAfterMaximumError) //Makes no sense to check as errors are rarely mutually exclusive
                {
                    // A hit here also sets hasIntroducedError, which blocks the deprecated and
                    // removed checks against the minimum below.
                    if (preferenceKey.Prototype.SupportedOSes?.IntroducedOn(model, targetMinimumVersion) ?? false)
                    {
                        if (preferenceKey.Prototype.SupportedOSes?[model]?.Introduced is string introducedVersion)
                        {
                            var errorFragment = string.Format(MainStrings.WasIntroducedInAfterMinimum_ValidationError_Fragment, modelDisplayName, introducedVersion);
                            // The target-version suffix is appended only when a minimum version is
                            // actually set.
                            if (!string.IsNullOrEmpty(targetMinimumVersion))
                            {
                                errorFragment = string.Format(MainStrings.TargetOfVersion_ValidationError_Fragment, errorFragment, targetMinimumVersion);
                            }
                            modelValidationErrors.Add(errorFragment);
                            hasIntroducedError = true;
                        }
                    }
                }
                // Deprecation counts as an error only when the settings ask for it.
                if (settings.DeprecationInvalidates)
                {
                    if (!hasIntroducedAfterMaximumError && !hasIntroducedError)
                    {
                        if (preferenceKey.Prototype.SupportedOSes?.DeprecatedOn(model, targetMinimumVersion) ?? false)
                        {
                            if (preferenceKey.Prototype.SupportedOSes?[model]?.Deprecated is string deprecatedVersion)
                            {
                                string precedifier = Precedifier(deprecatedVersion, targetMinimumVersion);
                                var errorFragment = string.Format(MainStrings.WasDeprecatedOnMinimum_ValidationError_Fragment, modelDisplayName, deprecatedVersion, precedifier);
                                // The suffix is added only when there is a target version and the
                                // versions differ. Example: deprecated "14.0" with minimum "13.0"
                                // gives "ahead of " plus the suffix; with minimum "14.0", neither
                                // is added.
                                if (!(string.IsNullOrEmpty(targetMinimumVersion) || string.IsNullOrEmpty(precedifier)))
                                {
                                    errorFragment = string.Format(MainStrings.TargetOfVersion_ValidationError_Fragment, errorFragment, targetMinimumVersion);
                                }
                                hasDeprecatedError = true;
                                modelValidationErrors.Add(errorFragment);
                            }
                        }
                    }
                }
                if (!hasIntroducedAfterMaximumError && !hasIntroducedError) //Makes no sense to check as errors are rarely mutually exclusive
                {
                    // Removal is checked against the minimum only when no introduced error has
                    // been reported for this model.
                    if (preferenceKey.Prototype.SupportedOSes?.RemovedFrom(model, targetMinimumVersion) ?? false)
                    {
                        if (preferenceKey.Prototype.SupportedOSes?[model]?.Removed is string removedVersion)
                        {
                            string precedifier = Precedifier(removedVersion, targetMinimumVersion);
                            var errorFragment = string.Format(MainStrings.WasRemovedInMinimum_ValidationError_Fragment, modelDisplayName, removedVersion, precedifier);
                            if (!(string.IsNullOrEmpty(targetMinimumVersion) || string.IsNullOrEmpty(precedifier)))
                            {
                                errorFragment = string.Format(MainStrings.TargetOfVersion_ValidationError_Fragment, errorFragment, targetMinimumVersion);
                            }
                            modelValidationErrors.Add(errorFragment);
                            hasRemovedError = true;
                        }
                    }
                }
                // Removal against the maximum is skipped when a removal was already reported
                // against the minimum, so the same removal is not described twice.
                if (!hasRemovedError && !hasIntroducedAfterMaximumError)
                {
                    if (preferenceKey.Prototype.SupportedOSes?.RemovedFrom(model, targetMaximumVersion) ?? false)
                    {
                        if (preferenceKey.Prototype.SupportedOSes?[model]?.Removed is string removedVersion)
                        {
                            string precedifier = Precedifier(removedVersion, targetMaximumVersion);
                            var errorFragment = string.Format(MainStrings.WasRemovedInMaximum_ValidationError_Fragment, modelDisplayName, removedVersion, precedifier);
                            if (!(string.IsNullOrEmpty(targetMaximumVersion) || string.IsNullOrEmpty(precedifier)))
                            {
                                errorFragment = string.Format(MainStrings.TargetOfVersion_ValidationError_Fragment, errorFragment, targetMaximumVersion);
                            }
                            modelValidationErrors.Add(errorFragment);
                            hasRemovedError = true;
                        }
                    }
                }
                // Deprecation against the maximum is reported only when neither a removal nor a
                // deprecation against the minimum was already reported.
                if (!hasRemovedError && !hasDeprecatedError && settings.DeprecationInvalidates)
                {
                    if (preferenceKey.Prototype.SupportedOSes?.DeprecatedOn(model, targetMaximumVersion) ?? false)
                    {
                        if (preferenceKey.Prototype.SupportedOSes?[model]?.Deprecated is string deprecatedVersion)
                        {
                            string precedifier = Precedifier(deprecatedVersion, targetMaximumVersion);
                            var errorFragment = string.Format(MainStrings.WasDeprecatedOnMaximum_ValidationError_Fragment, modelDisplayName, deprecatedVersion, precedifier);
                            if (!(string.IsNullOrEmpty(targetMaximumVersion) || string.IsNullOrEmpty(precedifier)))
                            {
                                errorFragment = string.Format(MainStrings.TargetOfVersion_ValidationError_Fragment, errorFragment, targetMaximumVersion);
                            }
                            modelValidationErrors.Add(errorFragment);
                        }
                    }
                }

                // The supervision message goes straight into the enclosing result list, not into
                // this model's fragments, and is added again for each targeted model that reports
                // Supervised.
                if (settings.SupervisionInvalidates)
                {
                    if (preferenceKey.Prototype.SupportedOSes?[model] is SupportedOS supportedOS)
                    {
                        if (supportedOS.Supervised ?? false)
                        {
                            validationErrors.Add(MainStrings.SupervisionRequired_ValidationError_Info);
                        }
                    }
                }

                return modelValidationErrors;
            }

            var unsupportedPlatforms = new List<SupportedOSes.Models>();
            // Every value of the Models enum is visited, and Targeting decides which ones count.
            var platformModels = ((SupportedOSes.Models[])Enum.GetValues(typeof(SupportedOSes.Models))).ToList();
            var validationFragments = new List<string>();

            foreach (var model in platformModels)
            {
                if (settings.Targeting(model))
                {
                    // When the prototype has no SupportedOSes data, the ?? true treats the model
                    // as supported, and ValidateModel runs for it.
                    if (!(preferenceKey.Prototype.SupportedOSes?.Supports(model) ?? true)) //The preference must be supported on platform
                    {
                        unsupportedPlatforms.Add(model);
                    }
                    else
                    {
                        validationFragments.AddRange(ValidateModel(model, settings, preferenceKey));
                    }
                }
            }

            if (unsupportedPlatforms.Count > 0)
            {
                string unsupportedPlatformsString;
                // One platform is shown by its display name; several are joined with an Oxford
                // comma and the localized "or" fragment.
                if (unsupportedPlatforms.Count == 1)
                {
                    unsupportedPlatformsString = SupportedOSesDisplay.DisplayName(unsupportedPlatforms[0]);
                }
                else
                {
                    unsupportedPlatformsString = Utilities.GetOxfordCommaString(unsupportedPlatforms.Select(platform => SupportedOSesDisplay.DisplayName(platform)).ToList(), MainStrings.Or_ValidationError_Fragment);
                }
                validationFragments.Add(string.Format(MainStrings.NoSupportOn_ValidationError_Fragment, unsupportedPlatformsString));
            }
            // All per-model fragments and the unsupported-platforms fragment are combined into a
            // single message, so at most one version-related error is added here.
            if (validationFragments.Count > 0)
            {
                validationErrors.Add(string.Format(MainStrings.ThePreference_ValidationError_Fragment, Utilities.GetOxfordCommaString(validationFragments, "and")));
            }

            return validationErrors;
        }

        #endregion

    }
}
