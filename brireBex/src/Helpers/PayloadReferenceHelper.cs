/*
 * Keeps a preference key whose value is another payload's UUID linked to that payload within the
 * same profile. The referring key's prototype lists the allowed domains in PayloadReference. On
 * each Value change the helper looks for a configuration payload with that UUID and an allowed
 * domain, then subscribes to that payload's UUID key and to the profile's payload collection. When
 * the referred UUID changes, the referring value follows it, and when the referred payload leaves
 * the collection, the referring value is cleared. ForgetReferredPayload drops both subscriptions
 * before a new target is looked up, so at most one payload is tracked at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using brireBex.Model;

namespace brireBex.Helpers
{
    class PayloadReferenceHelper
    {
        private PreferenceKey referringKey;
        /// <summary>
        /// The payload currently linked. It is null when the referring value matches no payload,
        /// and it is checked first so that an unchanged UUID causes no work.
        /// </summary>
        private Payload referredPayload;
        /// <summary>
        /// The exact collection and UUID key instances that were subscribed are held here, so they
        /// can be unsubscribed later even if the profile or the payload's UUID key changes.
        /// </summary>
        private ObservableCollection<Payload> trackedConfiguredPayloads;
        private PreferenceKey trackedUUIDKey;

        internal PayloadReferenceHelper(
            PreferenceKey referringKey
            )
        {
            this.referringKey = referringKey;
            referringKey.PropertyChanged += ReferringKey_PropertyChanged;
            // Running the handler once resolves the value the key already holds, since no change
            // event fires for that value.
            ReferringKey_PropertyChanged(this, new PropertyChangedEventArgs("Value"));
        }

        internal void ReferringKey_PropertyChanged(object _, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value") { return; }

            // Keys whose prototype has no PayloadReference list are never linked, and the handler
            // exits before reading the value.
            if (referringKey.Prototype.PayloadReference is not List<string> referredDomains)
            { return; }
            var referringKeyValue = referringKey.Value as string;

            if (this.referredPayload is Payload referredPayload)
            {
                var formerReferredUUID = (referredPayload.GetUUIDKey()?.Value as string);
                // If the referred payload's UUID key holds the same string as the referring key,
                // as it does after ReferredUUIDKey_PropertyChanged copies the UUID across, nothing
                // is torn down.
                if (referringKeyValue == formerReferredUUID)
                {
                    // nothing to do
                    return;
                }

                // remove all observers and references
                ForgetReferredPayload();
            }

            // A match needs both the UUID and an allowed domain, so a payload with the right UUID
            // in another domain is not linked. If no profile is reachable, the result is null and
            // nothing is tracked.
            var referredUUIDPayload = referringKey.Payload?.Profile?.ConfigurationPayloads.FirstOrDefault(
                (Payload payload) =>
                {
                    if ((payload.GetUUIDKey()?.Value as string) != referringKeyValue)
                    { return false; }
                    if (!referredDomains.Contains(payload.DomainPrototype.DomainString))
                    { return false; }
                    return true;
                });
            if (referredUUIDPayload is not null &&
                referredUUIDPayload.GetUUIDKey() is PreferenceKey referredUUIDKey)
            {
                // Subscriptions are made only when a payload with a UUID key is found; otherwise
                // referredPayload stays null after the earlier forget.
                referredUUIDKey.PropertyChanged += ReferredUUIDKey_PropertyChanged;
                trackedUUIDKey = referredUUIDKey;

                if (referredUUIDPayload.Profile?.ConfigurationPayloads is ObservableCollection<Payload> trackedPayloads)
                {
                    trackedPayloads.CollectionChanged += ConfiguredPayloads_CollectionChanged;
                    trackedConfiguredPayloads = trackedPayloads;
                }

                this.referredPayload = referredUUIDPayload;
            }
        }

        private void ForgetReferredPayload()
        {
            this.referredPayload = null;
            if (trackedConfiguredPayloads is not null)
            {
                trackedConfiguredPayloads.CollectionChanged -= ConfiguredPayloads_CollectionChanged;
                trackedConfiguredPayloads = null;
            }
            if (trackedUUIDKey != null)
            {
                trackedUUIDKey.PropertyChanged -= ReferredUUIDKey_PropertyChanged;
                trackedUUIDKey = null;
            }
        }

        private void ReferredUUIDKey_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not PreferenceKey referredKey)
            { return; }
            // Copies the new UUID into the referring key. If that raises a Value change, the
            // handler then finds the referred payload's UUID equal to the new value and returns
            // early.
            referringKey.Value = referredKey.Value;
        }

        private void ConfiguredPayloads_CollectionChanged(object _, NotifyCollectionChangedEventArgs e)
        {
            // Collection changes matter only while a payload is linked.
            if (this.referredPayload is not Payload referredPayload)
            { return; }

            List<Payload> removedPayloads = new List<Payload>();

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // For a reset, removed payloads are computed only when the event carries both
                    // the old and the new item lists.
                    if (e.OldItems is IList oldItemsOnReset &&
                        e.NewItems is IList newItemsOnReset)
                    {
                        removedPayloads.AddRange(oldItemsOnReset.OfType<Payload>().
                            Where((oldPayload) => !newItemsOnReset.Contains(oldPayload)));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems is IList removedItems)
                    {
                        removedPayloads.AddRange(removedItems.OfType<Payload>());
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems is IList replacedItems)
                    {
                        removedPayloads.AddRange(replacedItems.OfType<Payload>());
                    }
                    // A replace that inserts a payload with the same UUID re-links to the new
                    // instance instead of clearing the reference: forgetting and then rerunning
                    // the handler finds the replacement by its UUID. Without a matching new item,
                    // the replaced payload counts as removed.
                    if (removedPayloads.Contains(referredPayload) &&
                        e.NewItems is IList newItems &&
                        newItems.OfType<Payload>().FirstOrDefault(
                            newItem => (newItem.GetUUIDKey()?.Value as string) == (referredPayload.GetUUIDKey()?.Value as string))
                        is Payload replacementPayload)
                    {
                        ForgetReferredPayload();
                        ReferringKey_PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                        return;
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                default: break;
            }

            // Once the linked payload has left the collection, the reference is cleared by setting
            // the referring value to null.
            if (removedPayloads.Contains(referredPayload))
            {
                referringKey.Value = null;
                return;
            }
        }
    }
}
