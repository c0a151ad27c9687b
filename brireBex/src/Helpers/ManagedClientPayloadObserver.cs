/*
 * Tracks a managed-preferences payload's nested preference keys and calls a callback whenever any
 * of their values changes. Only payloads whose domain equals
 * GlobalConstants.ManagedPreferencesDomainString get an observer; the factory returns null for any
 * other payload. Subscriptions follow a fixed path: the PayloadContent key, then each domain key
 * in its dictionary, then the Forced and Set-Once keys in each domain's dictionary, then each
 * settings dictionary in those lists, and finally that dictionary's mcx_preference_settings key.
 * Every subscribed key is recorded in one list, so that a value change or Dispose can unsubscribe
 * all of them before the tree is walked again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NORSANEX.Manifests.Extensions;
using brireBex.Model;

namespace brireBex.Helpers
{
    // Observe all the keys that need to evaluate the plist preview along all the branches from a payload with
    // DomainString = "com.apple.ManagedClient.preferences" down to the actual settings managed,
    internal class ManagedClientPayloadObserver : IDisposable
    {
        /// <summary>
        /// Names of the mode keys whose lists are followed. Keys with any other name in a domain
        /// dictionary are not observed.
        /// </summary>
        private static List<string> mcxModes = new List<string> { "Forced", "Set-Once" };

        /// <summary>
        /// Every key currently subscribed. StopObservations unsubscribes from this list, so each
        /// subscription must be added here.
        /// </summary>
        private List<PreferenceKey> observedPreferenceKeys = new List<PreferenceKey>();
        private Action<Payload> MCXPayloadsChangedCallback;

        public Payload payload;

        private ManagedClientPayloadObserver(
            Payload payload,
            Action<Payload> callback)
        {
            this.payload = payload;
            this.MCXPayloadsChangedCallback = callback;

            // Subscriptions are built during construction, so the observer is live as soon as it
            // exists.
            ResetObservations();
        }

        public static ManagedClientPayloadObserver NewManagedClientPayloadObserver(
            Payload payload,
            Action<Payload> payloadsChangeCallback)
        {
            // Only non-mobileconfig plists with DomainString: "com.apple.ManagedClient.preferences" supported
            if (payload.DomainPrototype.DomainString != GlobalConstants.ManagedPreferencesDomainString)
            { return null; }

            return new ManagedClientPayloadObserver(payload, payloadsChangeCallback);
        }

        private void ResetObservations()
        {
            StopObservations();
            var payloadContentKey = payload.PreferenceKeys.FirstOrDefault(
                preferenceKey => preferenceKey.Prototype.Name == "PayloadContent");

            if (payloadContentKey is not null)
            {
                ObservePayloadContent(payloadContentKey);
            }
        }

        private void StopObservations()
        {
            foreach (var preferenceKey in observedPreferenceKeys)
            {
                preferenceKey.PropertyChanged -= PreferenceKey_PropertyChanged;
            }
            observedPreferenceKeys.Clear();
        }

        private void ObservePayloadContent(PreferenceKey payloadContentKey)
        {
            // Each level subscribes before checking its value's type. A key whose value is not yet
            // a dictionary therefore still triggers a rebuild once it becomes one.
            payloadContentKey.PropertyChanged += PreferenceKey_PropertyChanged;
            observedPreferenceKeys.Add(payloadContentKey);

            if (payloadContentKey.Value is not Dictionary<string, object> payloadContentDictionary)
            { return; }

            // Only values that are PreferenceKey instances are followed, and other entries in the
            // dictionary are ignored.
            foreach (var domainDictionaryKey in payloadContentDictionary.Values.OfType<PreferenceKey>())
            {
                ObserveMcxModesDictionary(domainDictionaryKey);
            }
        }

        private void ObserveMcxModesDictionary(PreferenceKey mcxModesDictionaryKey)
        {
            mcxModesDictionaryKey.PropertyChanged += PreferenceKey_PropertyChanged;
            observedPreferenceKeys.Add(mcxModesDictionaryKey);

            if (mcxModesDictionaryKey.Value is not Dictionary<string, object> mcxModesDictionary)
            { return; }

            foreach (var mcxModeArrayKey in mcxModesDictionary.Values.OfType<PreferenceKey>().Where(
                preferenceKey =>
                    preferenceKey.Prototype.Name != null && mcxModes.Contains(preferenceKey.Prototype.Name)))
            {
                ObserveMcxModeArray(mcxModeArrayKey);
            }
        }

        private void ObserveMcxModeArray(PreferenceKey mcxModeArrayKey)
        {
            mcxModeArrayKey.PropertyChanged += PreferenceKey_PropertyChanged;
            observedPreferenceKeys.Add(mcxModeArrayKey);

            // A mode key holds a BindingList of settings keys rather than a dictionary, and each
            // element is walked as a settings dictionary.
            if (mcxModeArrayKey.Value is not BindingList<PreferenceKey> mcxSettings)
            { return; }

            foreach (var mcxSettingsDictionaryKey in mcxSettings)
            {
                ObserveSettingsDictionary(mcxSettingsDictionaryKey);
            }
        }

        private void ObserveSettingsDictionary(PreferenceKey settingsDictionaryKey)
        {
            settingsDictionaryKey.PropertyChanged += PreferenceKey_PropertyChanged;
            observedPreferenceKeys.Add(settingsDictionaryKey);

            if (settingsDictionaryKey.Value is not Dictionary<string, object> settingsDictionary)
            { return; }

            // A settings dictionary without an mcx_preference_settings PreferenceKey stays
            // observed at this level but is not walked deeper.
            if (settingsDictionary.Get("mcx_preference_settings") is not PreferenceKey mcxPreferenceSettingsKey)
            { return; }

            ObserveMCXPreferenceSettingsDictionary(mcxPreferenceSettingsKey);
        }

        /// <summary>
        /// This is the deepest level: the key is subscribed but its contents are not walked, so
        /// only a change to its Value signals a setting change.
        /// </summary>
        private void ObserveMCXPreferenceSettingsDictionary(PreferenceKey mcxPreferenceSettingsKey)
        {
            mcxPreferenceSettingsKey.PropertyChanged += PreferenceKey_PropertyChanged;
            observedPreferenceKeys.Add(mcxPreferenceSettingsKey);
        }

        /// <summary>
        /// Only Value changes matter. The subscriptions are rebuilt here, so keys added under
        /// an observed branch are observed afterwards.
        /// </summary>
        private void PreferenceKey_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value") { return; }

            // Rebuilding first drops every subscription and then walks the current tree, so keys
            // that were replaced or removed stop being observed before the callback runs.
            ResetObservations();

            // Update dependents of the payload
            MCXPayloadsChangedCallback(payload);
        }

        /// <summary>
        /// Unsubscribes every recorded key, so later value changes no longer reach the callback.
        /// </summary>
        public void Dispose()
        {
            StopObservations();
        }
    }
}
