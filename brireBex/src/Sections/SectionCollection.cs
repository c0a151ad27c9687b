/*
 * Keeps an observable list of sections in step with the payloads of the current profile. Setting
 * Profile builds sections for the domain manager's domains, adds the root payload's view models,
 * replays the configuration payloads as a reset and then subscribes to that collection's changes.
 * Each payload is turned into view model descriptors; a view model is created only when no shown
 * view model already matches its descriptor, and it goes into the familiar section for its domain
 * or into a new unfamiliar section. Payloads in the managed preferences domain also get an
 * observer whose callback rebuilds that payload's view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Functional;
using brireBex.Helpers;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.View_Models;

namespace brireBex.Sections
{
    class SectionCollection
    {
        /// <summary>
        /// Familiar sections are added first when a profile is set; sections for unfamiliar
        /// payloads are appended after them as view models arrive.
        /// </summary>
        public ObservableCollection<Section> Sections { get; private set; } = new ObservableCollection<Section>();
        /// <summary>
        /// One entry per managed preferences payload that produced an observer; entries are
        /// disposed and dropped when their payload leaves the profile.
        /// </summary>
        List<ManagedClientPayloadObserver> managedClientPayloadObservers = new List<ManagedClientPayloadObserver>();

        /// <summary>
        /// Builds a new flat list on every read, with a null section list counted as empty, so
        /// callers get a snapshot that later section changes do not alter.
        /// </summary>
        public List<PayloadViewModel> PayloadViewModels =>
            Sections.SelectMany(section => section.PayloadViewModels ?? new ObservableCollection<PayloadViewModel>()).ToList();

        Profile profile;
        public Profile Profile
        {
            get => profile;
            set
            {
                profile = value;
                // Assigning the profile triggers the whole rebuild, including on null.
                SetupProfile();
            }
        }

        void SetupProfile()
        {
            var unwrappedProfile = profile;
            if (unwrappedProfile is null)
            {
                // Copies the list first because removing from Sections while enumerating it
                // directly would throw.
                Sections.ToList().ForEach(section => Sections.Remove(section));
                return;
            }

            // Domains sharing a title and category are merged into one section before anything is
            // added.
            GetFamiliarUnconfiguredSections(unwrappedProfile.DomainManager)
                .ForEach(section => Sections.Add(section));

            // The root payload is added directly; it is not in ConfigurationPayloads, so the reset
            // below never removes it.
            if (!(unwrappedProfile.RootPayload is null))
                PayloadAddedToProfile(unwrappedProfile.RootPayload);

            if (!(unwrappedProfile.ConfigurationPayloads is null))
            {
                // Replaying a Reset before subscribing brings the sections up to date with
                // payloads that already exist, and later changes then arrive one event at a time.
                ConfiguredPayloadsChanged(unwrappedProfile.ConfigurationPayloads, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                unwrappedProfile.ConfigurationPayloads.CollectionChanged += ConfiguredPayloadsChanged;
            }
        }

        void ConfiguredPayloadsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events whose sender is not a payload collection are ignored, because the Reset
            // branch needs the full current contents.
            if (!(sender is ICollection<Payload> payloads))
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var newItems = e.NewItems;
                    if (!(newItems is null))
                        foreach (var payLoad in newItems.OfType<Payload>())
                            PayloadAddedToProfile(payLoad);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    var oldItems = e.OldItems;
                    if (oldItems is null)
                        break;
                    PayloadsRemovedFromProfile(oldItems.OfType<Payload>().ToList());
                    break;

                // A replace is handled as a removal of the old items followed by an addition of
                // the new ones.
                case NotifyCollectionChangedAction.Replace:
                    var oldReplacedItems = e.OldItems;
                    if (!(oldReplacedItems is null))
                        PayloadsRemovedFromProfile(oldReplacedItems.OfType<Payload>().ToList());

                    var newReplacedItems = e.NewItems;
                    if (!(newReplacedItems is null))
                        foreach (var payLoad in newReplacedItems.OfType<Payload>().ToList())
                            PayloadAddedToProfile(payLoad);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Payloads that are shown or observed but no longer in the sender are removed
                    // first. The root payload is not part of the sender and is kept.
                    var clearedPayloads = PayloadViewModels.Select(viewModel => viewModel.OriginatingPayload)
                        .Concat(managedClientPayloadObservers.Select(observer => observer.payload))
                        .Where(candidate => !(candidate is null) && candidate != profile?.RootPayload && !payloads.Contains(candidate))
                        .Distinct().ToList();
                    // For example, with sender [A, B], root R, view models from A, C and R, and an
                    // observer for D, the cleared list is C and D.
                    if (clearedPayloads.Count > 0)
                        PayloadsRemovedFromProfile(clearedPayloads);

                    // Every payload in the sender is re-added; those that already have view models
                    // are skipped by the descriptor check in AddPayloadViewModels.
                    foreach (var payload in payloads)
                        PayloadAddedToProfile(payload);
                    break;

                // A move changes no payload membership, so there is nothing to update.
                case NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        void PayloadAddedToProfile(Payload payload)
        {
            var viewModelDescriptors = PayloadViewModel.PayloadViewModelDescriptorsFromPayload(payload);
            AddPayloadViewModels(viewModelDescriptors);

            // Only payloads in the managed preferences domain are watched for changes to their own
            // contents.
            if (!(payload.DomainPrototype.DomainString == GlobalConstants.ManagedPreferencesDomainString))
                return;

            // The observer calls back with the payload so that only that payload's view models are
            // rebuilt.
            var managedClientPayloadObserver = ManagedClientPayloadObserver.NewManagedClientPayloadObserver(payload, ResetManagedClientPayloadViewModels);
            if (!(managedClientPayloadObserver is null))
                managedClientPayloadObservers.Add(managedClientPayloadObserver);
        }

        void PayloadsRemovedFromProfile(List<Payload> payloads)
        {
            var sectionsAndPayloadViewModels = GetSectionsAndPayloadViewModels(payloads);
            foreach (var (section, payloadViewModels) in sectionsAndPayloadViewModels.Select(kvp => (kvp.Key, kvp.Value)))
            {
                // View models that report InTransition are left in their section rather than
                // removed.
                var viewModelsToRemove = payloadViewModels.Where(viewModel => !viewModel.InTransition).ToList();
                RemovePayloadViewModels(viewModelsToRemove, section);
            }

            // Matching is by the payload reference stored on each observer; each match is disposed
            // before it is dropped from the list.
            var observersToRemove = managedClientPayloadObservers.ToList().Where(observer => payloads.Contains(observer.payload)).ToList();
            foreach (var observer in observersToRemove)
            {
                observer.Dispose();
                managedClientPayloadObservers.Remove(observer);
            }
        }

        void RemovePayloadViewModels(List<PayloadViewModel> payloadViewModels, Section section)
        {
            section.PayloadsRemoved(payloadViewModels);
            // Familiar sections stay even when empty, while an unfamiliar section exists only as
            // long as it holds view models.
            if (section.SectionKind == Section.Kinds.unfamiliar && section.PayloadViewModels.Count == 0)
                Sections.Remove(section);
        }

        void RemovePayloadViewModels(List<PayloadViewModel> payloadViewModelsToRemove)
        {
            // Groups the given view models by the section that currently holds them, so each
            // section is told about its removals in one call.
            var payloadViewModelsBySection = new Dictionary<Section, List<PayloadViewModel>>();
            foreach (var section in Sections)
            {
                foreach (var model in section.PayloadViewModels)
                {
                    if (payloadViewModelsToRemove.Contains(model))
                    {
                        var payloadViewModelsForSection = payloadViewModelsBySection.TryGetValue(section, out var existingPayloadViewModels) ? existingPayloadViewModels : new List<PayloadViewModel>();
                        payloadViewModelsForSection.Add(model);
                        payloadViewModelsBySection[section] = payloadViewModelsForSection;
                    }
                }
            }

            foreach (var (section, payloadViewModels) in payloadViewModelsBySection.Select(kvp => (kvp.Key, kvp.Value)))
                RemovePayloadViewModels(payloadViewModels, section);
        }

        /// <summary>
        /// Diffs a changed managed payload against what is shown: view models no descriptor
        /// describes any more are removed unless in transition, and descriptors with no matching
        /// view model are then added.
        /// </summary>
        void ResetManagedClientPayloadViewModels(Payload payload)
        {
            //  find payload view models that exist for this payload
            var existingPayloadViewModelsForPayload =
                new HashSet<PayloadViewModel>(PayloadViewModels.Where(
                    viewModel => viewModel.OriginatingPayload == payload));

            var newViewModelDescriptors = PayloadViewModel.PayloadViewModelDescriptorsFromPayload(payload);

            var removedPayloadViewModels = new List<PayloadViewModel>();
            foreach (var existingPayloadModel in existingPayloadViewModelsForPayload)
            {
                var modelWasRemoved = !newViewModelDescriptors.Any(descriptor => existingPayloadModel.IsDescribedBy(descriptor));
                if (modelWasRemoved)
                    removedPayloadViewModels.Add(existingPayloadModel);
            }
            removedPayloadViewModels = removedPayloadViewModels.Where(viewModel => !viewModel.InTransition).ToList();
            RemovePayloadViewModels(removedPayloadViewModels);
            AddPayloadViewModels(newViewModelDescriptors);
        }

        void AddPayloadViewModels(List<PayloadViewModel.Descriptor> payloadViewModelDescriptors)
        {
            // This filter is checked against the view models shown before this call, since the
            // list is built before any new view model is added.
            var addedPayloadViewModelDescriptors =
                payloadViewModelDescriptors.Where(descriptor => !PayloadViewModels.Any(viewModel => viewModel.IsDescribedBy(descriptor)));
            AddPayloadViewModels(addedPayloadViewModelDescriptors.CompactMap(descriptor => descriptor.NewPayloadViewModel()).ToList());
        }

        void AddPayloadViewModels(List<PayloadViewModel> addedPayloadViewModels)
        {
            foreach (var addedPayloadViewModel in addedPayloadViewModels)
            {
                // Only the first section whose domains include the view model's domain string is
                // considered.
                var existingSection =
                    Sections.FirstOrDefault(section => section.Domains.Keys.Contains(addedPayloadViewModel.DomainPrototype.DomainString));

                // A familiar section takes the view model; when the first match is unfamiliar or
                // there is none, a new unfamiliar section is created for it.
                if (!(existingSection is null) && existingSection.SectionKind != Section.Kinds.unfamiliar)
                {
                    existingSection.PayloadAdded(addedPayloadViewModel);
                }
                else
                {
                    var section = Section.GetSectionForUnfamiliarPayload(addedPayloadViewModel);
                    Sections.Add(section);
                }
            }
        }

        /// <summary>
        /// Finds shown view models by rebuilding each payload's descriptors and checking every
        /// section's view models against them, grouped by section.
        /// </summary>
        Dictionary<Section, List<PayloadViewModel>> GetSectionsAndPayloadViewModels(List<Payload> payloads)
        {
            var sectionsAndViewModels = new Dictionary<Section, List<PayloadViewModel>>();
            foreach (var payload in payloads)
            {
                var viewModelDescriptors = PayloadViewModel.PayloadViewModelDescriptorsFromPayload(payload);
                foreach (var section in Sections)
                {
                    foreach (var payloadViewModel in section.PayloadViewModels)
                    {
                        var needsUpdate = viewModelDescriptors.Any(descriptor => payloadViewModel.IsDescribedBy(descriptor));
                        if (!needsUpdate)
                            continue;
                        var viewModelsForSection = sectionsAndViewModels.TryGetValue(section, out var viewModels) ? viewModels : new List<PayloadViewModel>();
                        viewModelsForSection.Add(payloadViewModel);
                        sectionsAndViewModels[section] = viewModelsForSection;
                    }
                }
            }
            return sectionsAndViewModels;
        }

        /// <summary>
        /// Builds one section per distinct title and category pair from the domain manager's
        /// domains, in the order the domains are returned.
        /// </summary>
        List<Section> GetFamiliarUnconfiguredSections(PFMDomainManager domainManager)
        {
            var sections = new List<Section>();
            foreach (PFMDomain domain in domainManager.DomainsArray())
            {
                // For example, two domains with the same title and category give one section
                // holding both, while a third with another category gets its own.
                var existingSection = sections.FirstOrDefault(section =>
                    section.Title == domain.Title && section.DomainCategory == domain.DomainCategory);
                if (!(existingSection is null))
                {
                    existingSection.AddDomain(domain);
                }
                else
                {
                    var section = new Section(domain);
                    sections.Add(section);
                }
            }

            return sections;
        }
    }
}
