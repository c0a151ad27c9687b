/*
 * Builds and drives the editor for one payload. The constructor turns the view model's preference
 * keys into a sorted list of Field controls, stacks them in _FieldsStackView, and keeps them in
 * FieldViewControllers so later passes can skip the stack's other children. Visibility is
 * recomputed from shared state whenever settings, group selection or defaults change: the current
 * FieldDisplaySettings (configured filter, platform filter and highlighted term), the selected
 * group segment, and each key's conditional exclusion. Validation passes walk the same list and
 * report error counts to the owning SectionViewController, which also removes payloads by row
 * index. Menu commands forward managed-client mode changes to the PayloadViewModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using BetterDP;

using brireBex.Field_Controllers;
using brireBex.Field_Controllers.Specialty_Field_Controllers;
using brireBex.Helpers;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.Settings_Objects;
using brireBex.View_Controllers.Field_Controllers;
using brireBex.View_Models;
using brireBex.ViewModels;

using ViewKit;

using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace brireBex.View_Controllers {
    /// <summary>
    /// Interaction logic for PayloadViewController.xaml
    /// </summary>
    public partial class PayloadViewController : UserControl {

        /// <summary>
        /// Registered without a change callback, so setting it has no side effects in this class.
        /// </summary>
        public static DependencyProperty PayloadDisplayNameKeyProperty = DependencyProperty.Register(nameof(PayloadDisplayNameKey), typeof(PreferenceKey), typeof(PayloadViewController));

        /// <summary>
        /// Changes go to OnDependencyPropertyChanged, which passes the new settings on to field
        /// validators.
        /// </summary>
        public static DependencyProperty ValidationSettingsProperty = DependencyProperty.Register(nameof(ValidationSettings), typeof(ValidationSettings), typeof(PayloadViewController), new PropertyMetadata(OnDependencyPropertyChanged));

        /// <summary>
        /// Shares the change callback with ValidationSettings, but that callback only acts on
        /// ValidationSettings. The constructor sets Groups only when the domain defines at least
        /// one display group.
        /// </summary>
        public static DependencyProperty GroupsProperty =
            DependencyProperty.Register(
                nameof(Groups),
                typeof(ObservableCollection<Segment>),
                typeof(PayloadViewController),
                new PropertyMetadata(OnDependencyPropertyChanged)
            );

        /// <summary>
        /// Null until the first FieldDisplaySettingsChanged call. While it is null, the configured
        /// and platform filters in ShouldFieldBeHidden are inactive, and ResetAllFieldsVisibility
        /// never shows the empty-state view.
        /// </summary>
        private FieldDisplaySettings? FieldDisplaySettings;

        public PreferenceKey PayloadDisplayNameKey {
            get => (PreferenceKey)GetValue(PayloadDisplayNameKeyProperty);
            set => SetValue(PayloadDisplayNameKeyProperty, value);
        }

        public ValidationSettings ValidationSettings {
            get => (ValidationSettings)GetValue(ValidationSettingsProperty);
            set => SetValue(ValidationSettingsProperty, value);
        }

        /// <summary>
        /// Collection of labels for the stack of paidload segments
        /// </summary>
        public ObservableCollection<Segment> Groups {
            get => (ObservableCollection<Segment>)GetValue(GroupsProperty);
            set => SetValue(GroupsProperty, value);
        }

        /// <summary>
        /// Updated by FieldValidationStatusChanged and ValidateAndReturnNumberOfErrors; Validate
        /// returns its count without storing it here.
        /// </summary>
        public int ErrorCount { get; private set; } = 0;

        public SectionViewController? SectionViewController { get; private set; }

        /// <summary>
        /// Convenience property that wraps access to checkbox state of the CollapseButton.
        /// </summary>
        public bool IsCollapsed {
            // An indeterminate (null) check state counts as expanded.
            get { return _PayloadCollapseButton.IsChecked ?? false; }
        }

        /// <summary>
        /// Keeping track of FVCs separately from UIElements means we don't have to go through every GUI element whenever we want to perform an operation on the FVCs.
        /// This is much faster.
        /// </summary>
        public List<Field> FieldViewControllers { get; private set; } = new List<Field>();

        /// <summary>
        /// Skips InitializeComponent and field construction, and leaves SectionViewController null.
        /// </summary>
        PayloadViewController() { }

        public PayloadViewController(SectionViewController sectionViewController, PayloadViewModel payloadViewModel) {
            SectionViewController = sectionViewController;

            InitializeComponent();

            DataContext = payloadViewModel;

            // Each map entry becomes one segment, in enumeration order. The int keys are not read,
            // so a segment's position in Groups is the index that ShouldFieldBeHidden compares
            // with a key's group index.
            if (payloadViewModel.DomainPrototype.DisplayGroupsLabelMap is Dictionary<int, string> displayGroupsLabelMap) {
                var newGroups = new ObservableCollection<Segment>();

                foreach (var entry in displayGroupsLabelMap) {
                    var newSegment = new Segment();
                    newSegment.Title = entry.Value;

                    newGroups.Add(newSegment);
                }

                // An empty map leaves Groups unset and the selection handler unsubscribed, so no
                // group filtering takes place.
                if (newGroups.Count > 0) {
                    Groups = newGroups;

                    _GroupsSegmentedControl.SegmentSelected += _GroupsSegmentedControl_SegmentSelected;
                }

            }

            var preferenceKeys = GetKeysAndSurfacedSubkeysSorted(payloadViewModel.PreferenceKeys);

            foreach (var preferenceKey in preferenceKeys) {
                // Only user-visible keys get a Field; dictionary keys are skipped unless they
                // represent a custom dictionary.
                if (preferenceKey.Prototype.UserVisible &&
                    !(preferenceKey.Prototype.Kind == PFMKeyPrototype.Kinds.dictionary
                      && !preferenceKey.Prototype.RepresentsCustomDictionary)) {

                    var fieldControl = new Field(preferenceKey);
                    FieldViewControllers.Add(fieldControl);

                    // A conditionally excluded key re-evaluates only its own Field when its
                    // condition flips, instead of running a full pass. The lambda captures this
                    // iteration's fieldControl.
                    if (preferenceKey.IsExclusionConditional()) {
                        preferenceKey.ExcludedHiddenByConditionalChanged += () => {
                            ResetFieldVisibility(fieldControl);
                        };
                    }
                }
            }

            // Fields are added after the list is complete, so the stack order matches the sorted
            // key order.
            foreach (var fieldViewController in FieldViewControllers) {
                _FieldsStackView.Children.Add(fieldViewController);
            }

            // Insert signing box under the payload description field if it exists.
            if (payloadViewModel.DomainPrototype.DomainString == NORSANEX.Manifests.GlobalConstants.GeneralConfigurationDomainString &&
                payloadViewModel.Payload?.Profile is Profile profile) {

                // The signing control goes into the stack but not into FieldViewControllers, so
                // filtering, validation and default population, which all loop over that list,
                // never touch it.
                var signingFieldViewController = new SigningFieldViewController(profile);

                var descriptionFieldViewController =
                    _FieldsStackView.Children.OfType<Field>().FirstOrDefault(controller => controller.PreferenceKey.Prototype.Name == "PayloadDescription");

                if (descriptionFieldViewController is not null) {
                    // Placed directly below the description field; for example, a description at
                    // index 2 puts the signing control at index 3.
                    _FieldsStackView.Children.Insert(_FieldsStackView.Children.IndexOf(descriptionFieldViewController) + 1, signingFieldViewController);
                } else {
                    // Maintained just in case we encounter a future iteration of the manifest that doesn't include a general configuration payload description, for whatever reason.
                    _FieldsStackView.Children.Add(signingFieldViewController);
                }
            }

            // Slight hack to bring back some padding between the remaining controls and the removed payload description header.
            // Hardcoding this value is fine for now because the margin above the payload description header is pretty niche and easy to refind in the future if it becomes a problem.
            if (!payloadViewModel.ShouldShowHeader && _FieldsStackView.Children.Count > 0) {
                // Only the top margin is replaced, with 20; the other sides keep their current
                // values.
                if (_FieldsStackView.Children[0] is FrameworkElement firstField) {
                    firstField.Margin = new Thickness(firstField.Margin.Left, 20, firstField.Margin.Right, firstField.Margin.Bottom);
                }
            }

            // Runs last so the initial state honours the selected group and conditional
            // exclusions. FieldDisplaySettings is still null at this point, so no filter hides
            // anything yet.
            ResetAllFieldsVisibility();

        }

        /// <summary>
        /// Any selection, including a null segment, triggers a full visibility pass.
        /// </summary>
        private void _GroupsSegmentedControl_SegmentSelected(Segment? segment) {
            SelectedGroupChanged();
        }

        /// <summary>
        /// Only validators whose ValidationSettings is still null receive the payload's settings,
        /// so a value already assigned is not overwritten.
        /// </summary>
        public static void OnDependencyPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
            if (o is PayloadViewController payloadViewController) {
                if (args.Property == ValidationSettingsProperty) {
                    var FieldViewControllers = payloadViewController
                        .FieldViewControllers
                        .OfType<Field>();

                    foreach (var fieldViewController in FieldViewControllers) {
                        if (fieldViewController.DataContext is FieldViewModel fieldViewModel) {
                            if (fieldViewModel.FieldValidator.ValidationSettings is null) {
                                fieldViewModel.FieldValidator.ValidationSettings = payloadViewController.ValidationSettings;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden field takes no space in the stack.
        /// </summary>
        private void ResetFieldVisibility(Field fieldViewController) {
            if (ShouldFieldBeHidden(fieldViewController)) {
                fieldViewController.Visibility = Visibility.Collapsed;
            } else {
                fieldViewController.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Purely user-decision-governed. Visibility rules for fields conditional on the value of other fields should not be
        /// side-effected by the function.
        /// </summary>
        private void ResetAllFieldsVisibility() {
            foreach (var fieldViewController in FieldViewControllers) {
                ResetFieldVisibility(fieldViewController);
            }

            // Counts only the Field children of the stack, after the per-field pass has set their
            // visibility.
            var visibleFieldCount =
                _FieldsStackView.Children
                                .OfType<Field>()
                                .Count(child => child.Visibility != Visibility.Collapsed);

            // With no visible fields, the empty-state view appears only when a platform or
            // configured filter is active; otherwise its visibility is left as it was.
            if (visibleFieldCount > 0) {
                _NoFieldsDisplayedViewController.Visibility = Visibility.Collapsed;
            } else if (FieldDisplaySettings?.FilteredForPlatforms.Count > 0 || FieldDisplaySettings?.FilteredForConfigured == true) {
                _NoFieldsDisplayedViewController.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The checks run in order: configured-only filter (keys not being written out), platform
        /// filter, selected group, then conditional exclusion. The first check that matches hides
        /// the field.
        /// </summary>
        private bool ShouldFieldBeHidden(Field fieldViewController) {
            if (FieldDisplaySettings?.FilteredForConfigured == true
                && !fieldViewController.PreferenceKey.IsWritingOut) {
                return true;
            }

            if (ShouldFieldBePlatformFilterHidden(fieldViewController)) {
                return true;
            }

            // The group test applies only when Groups exists, a segment is selected and found in
            // Groups, and the key has a group index. For example, selected index 1 hides a key in
            // group 0, while keys without a group index pass through.
            if (Groups is IList<Segment> groups
                && _GroupsSegmentedControl.SelectedSegment is Segment selectedSegment
                && groups.IndexOf(selectedSegment) is int selectedIndex
                && selectedIndex != -1
                && fieldViewController.PreferenceKey.GroupOrInheritedGroupIndex is int fieldGroupIndex) {
                if (fieldGroupIndex != selectedIndex) {
                    return true;
                }
            }

            return fieldViewController.PreferenceKey.ExcludedHiddenByConditional;
        }

        /// <summary>
        /// Returns false if the preference is accepted by the global platform filter and any applicable group-specific platform filters. Returns true if the preference should be hidden by the platform filters.
        /// </summary>
        private bool ShouldFieldBePlatformFilterHidden(Field fieldViewController) {
            // Example: filters {A, B} with payload platforms {A, B, C} keep the field, but filters
            // {A, B} with payload {A} hide it, because B is not in the payload set. A null
            // platform set at either level skips that level's check.
            if (FieldDisplaySettings?.FilteredForPlatforms is HashSet<NORSANEX.Manifests.SupportedOSes.Models> platformFilters) {
                // If all the platforms that this payload applies to are not included in the platform filter set, return true.
                if ((DataContext as PayloadViewModel)?.DomainPrototype.SupportedOSes?.AllModels is HashSet<NORSANEX.Manifests.SupportedOSes.Models> payloadPlatforms) {
                    if (!platformFilters.IsSubsetOf(payloadPlatforms)) {
                        return true;
                    }
                }

                // If the preference isn't available on any of the platforms the filter specifies, return true. Payload restrictions supersede preference restrictions, so this is the most conservative approach we can take.
                if (fieldViewController.PreferenceKey.Prototype.SupportedOSes?.AllModels is HashSet<NORSANEX.Manifests.SupportedOSes.Models> subkeyPlatforms) {
                    if (!platformFilters.IsSubsetOf(subkeyPlatforms)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The row number is this payload's index in its parent StackPanel, found by walking up
        /// from the clicked button.
        /// </summary>
        private void RemovePayloadButtonClicked(object sender, RoutedEventArgs e) {
            if (sender is Button button) {
                if (GetViewRowNumber(button) is int viewControllerRowNumber) {
                    SectionViewController?.RemovePayload(viewControllerRowNumber);
                }
            }
        }

        /// <summary>
        /// Validates all fields on the payload regardless of visibility.
        /// </summary>
        /// <returns></returns>
        public int Validate() {
            // Runs both value and settings validation on every listed field, visible or not, and
            // counts each field at most once. ErrorCount is left unchanged.
            int errorCount = 0;

            foreach (var fieldViewController in FieldViewControllers.OfType<Field>()) {
                if (fieldViewController.DataContext is FieldViewModel fieldViewModel) {
                    var validator = fieldViewModel.FieldValidator;
                    if (validator != null) {
                        validator.ValidateValue();
                        validator.ValidateSettings();
                        if (!string.IsNullOrEmpty(validator.ProminentError)) {
                            errorCount++;
                        }
                    }
                }
            }

            return errorCount;
        }

        /// <summary>
        /// Callback to fields when their validation success changes to save us from a full payload validation.
        /// </summary>
        public void FieldValidationStatusChanged() {
            // Reads each validator's current ProminentError without revalidating, then stores the
            // count and tells the section to refresh its totals.
            int errorCount = 0;

            foreach (var fieldViewController in FieldViewControllers.OfType<Field>()) {
                if (fieldViewController.DataContext is FieldViewModel fieldViewModel) {
                    if (!string.IsNullOrEmpty(fieldViewModel.FieldValidator.ProminentError)) {
                        errorCount++;
                    }
                }
            }

            ErrorCount = errorCount;
            // Needs SectionViewController to be set, which only the public constructor does.
            SectionViewController!.PayloadErrorCountChanged();
        }

        /// <summary>
        /// Checks all fields, including fields hidden by filters, to see if they are valid. This method is
        /// for cases when the image signing process is attempted and we need to check absolutely every field
        /// </summary>
        public int ValidateAndReturnNumberOfErrors() {
            // Same pass as Validate, but the result is also stored in ErrorCount; the section is
            // not notified.
            var errorCount = 0;

            foreach (var fieldViewController in FieldViewControllers.OfType<Field>()) {
                if (fieldViewController.DataContext is FieldViewModel fieldViewModel) {
                    fieldViewModel.FieldValidator.ValidateValue();
                    fieldViewModel.FieldValidator.ValidateSettings();

                    if (!string.IsNullOrEmpty(fieldViewModel.FieldValidator.ProminentError)) {
                        errorCount++;
                    }
                }
            }

            ErrorCount = errorCount;
            return errorCount;
        }

        /// <summary>
        /// Follows logical Parent links upward until it reaches a PayloadViewController, then
        /// returns that control's index among its StackPanel parent's children. Returns null if the
        /// chain ends first, reaches a parent that is not a FrameworkElement, or the payload's
        /// parent is not a StackPanel.
        /// </summary>
        private int? GetViewRowNumber(FrameworkElement view) {
            FrameworkElement? nextParent = view;

            while (nextParent is not null && nextParent.Parent is not null) {
                if (nextParent is PayloadViewController) {
                    return (nextParent.Parent as StackPanel)?.Children.IndexOf(nextParent);
                } else if (nextParent.Parent is FrameworkElement parentFrameworkElement) {
                    nextParent = parentFrameworkElement;
                } else {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Flattens each key into itself or its surfaced subkeys. Keys with a SortingIndex come
        /// first in ascending order, and the rest follow in their original order; for example,
        /// indices 3, none, 1 yield 1, 3, none. OrderBy is stable, so equal indices keep their
        /// flattened order.
        /// </summary>
        private List<PreferenceKey> GetKeysAndSurfacedSubkeysSorted(List<PreferenceKey> keys) {
            var flattenedKeyList = new List<PreferenceKey>();

            foreach (var key in keys) {
                flattenedKeyList.AddRange(key.GetKeysOrSurfacedSubkeys());
            }

            var indexedPreferenceKeys = new List<PreferenceKey>();
            var nonIndexedPreferenceKeys = new List<PreferenceKey>();

            foreach (var key in flattenedKeyList) {
                if (key.Prototype.SortingIndex is not null) {
                    indexedPreferenceKeys.Add(key);
                } else {
                    nonIndexedPreferenceKeys.Add(key);
                }
            }

            indexedPreferenceKeys = indexedPreferenceKeys.OrderBy(preferenceKey => preferenceKey.Prototype.SortingIndex).ToList();
            return indexedPreferenceKeys.Concat(nonIndexedPreferenceKeys).ToList();
        }

        /// <summary>
        /// Loaded once for the type and shared by every instance's group segments.
        /// </summary>
        static private BitmapSource GroupHighlight = Utilities.LoadResourceImageByName("highlightBadge@2x.png");

        public void FieldDisplaySettingsChanged(FieldDisplaySettings newFieldDisplaySettings) {
            // True when at least one side has a term and the two differ: null to "wifi" or "wifi"
            // to null counts as a change, null to null does not. The comparison is against the
            // settings last applied.
            var highlightedTermChanged = (FieldDisplaySettings?.HighlightedTerm is not null || newFieldDisplaySettings.HighlightedTerm is not null) && FieldDisplaySettings?.HighlightedTerm != newFieldDisplaySettings.HighlightedTerm;

            var finalizedFieldDisplaySettings = newFieldDisplaySettings;

            // The equality check below compares these wrapped settings, and the wrapped value is
            // what gets stored and passed to each field.
            if (DataContext is PayloadViewModel payloadViewModel) {
                // Provide to it the platform filters of the payload as well.
                finalizedFieldDisplaySettings = new FieldDisplaySettings(newFieldDisplaySettings, payloadViewModel.DomainPrototype.SupportedOSes);
            }

            // Equal settings end the call, skipping the field updates, the highlight reset and the
            // visibility pass.
            if (Equals(FieldDisplaySettings, finalizedFieldDisplaySettings)) {
                return;
            }

            FieldDisplaySettings = finalizedFieldDisplaySettings;

            HashSet<int>? newGroupsToHighlight = null;

            // Every field gets the new settings. The highlight logic applies only to grouped or
            // conditionally excluded keys, and only when the term changed.
            foreach (var fieldViewController in FieldViewControllers.OfType<Field>()) {
                fieldViewController.FieldDisplaySettingsChanged(finalizedFieldDisplaySettings);

                if (highlightedTermChanged) {
                    if (fieldViewController.PreferenceKey.GroupOrInheritedGroupIndex is not null || fieldViewController.PreferenceKey.IsExclusionConditional()) {
                        if (!string.IsNullOrEmpty(finalizedFieldDisplaySettings.HighlightedTerm ?? "")) {
                            // A match records the key's group for a highlight badge and, for a
                            // conditional key, sets AllExclusionsShouldDisable, then skips the
                            // clearing step below.
                            if ((fieldViewController.DataContext as FieldViewModel)?.IsEvaluatingToHighlightedTerm ?? false) {
                                if (fieldViewController.PreferenceKey.GroupOrInheritedGroupIndex is int groupIndex) {
                                    if (newGroupsToHighlight is null) {
                                        newGroupsToHighlight = new HashSet<int> { groupIndex };
                                    } else {
                                        newGroupsToHighlight.Add(groupIndex);
                                    }
                                }

                                if (fieldViewController.PreferenceKey.IsExclusionConditional()) {
                                    fieldViewController.PreferenceKey.AllExclusionsShouldDisable = true;
                                }

                                continue;
                            }
                        }

                        // Keys that don't match, and all such keys when the new term is empty,
                        // have AllExclusionsShouldDisable cleared.
                        if (fieldViewController.PreferenceKey.AllExclusionsShouldDisable) {
                            fieldViewController.PreferenceKey.AllExclusionsShouldDisable = false;
                        }
                    }
                }
            }

            if (highlightedTermChanged) {
                // An empty set clears every badge, for example when the term is removed.
                ResetGroupHighlights(newGroupsToHighlight ?? new HashSet<int>());
            }

            ResetAllFieldsVisibility();
        }

        /// <summary>
        /// Badges are assigned by segment position: a segment gets GroupHighlight when its index is
        /// in the set, and otherwise its image is cleared.
        /// </summary>
        private void ResetGroupHighlights(HashSet<int> groupsToHighlight) {
            if (Groups is null) {
                return;
            }

            foreach (var (item, index) in Groups.Select((item, index) => (item, index))) {
                if (groupsToHighlight.Contains(index)) {
                    item.CustomImage = GroupHighlight;
                } else {
                    item.CustomImage = null;
                }
            }
        }

        /// <summary>
        /// Sneaky little method we need to invoke before collapsing all lest the payload's widths get resized.
        /// It sucks, I know.
        /// </summary>
        public void CollapsePayload() {
            // Toggling only when the state differs makes repeated calls harmless.
            if (!IsCollapsed) {
                ToggleCollapsing();
            }
        }

        public void UncollapsePayload() {
            if (IsCollapsed) {
                ToggleCollapsing();
            }
        }

        public void ToggleCollapsing() {
            // IsCollapsed reads its value from this same button.
            _PayloadCollapseButton.IsChecked = !_PayloadCollapseButton.IsChecked;
        }

        public void PopulateDefaultValues() {
            // Fields hidden only by the configured or group filters still receive defaults;
            // platform-filtered fields do not.
            foreach (var fieldViewController in FieldViewControllers) {
                if (!ShouldFieldBePlatformFilterHidden(fieldViewController)) {
                    fieldViewController.PreferenceKey.SetDefaultValue();
                }
            }

            // Re-run so that the configured filter, which checks IsWritingOut, sees the keys after
            // their defaults are set.
            ResetAllFieldsVisibility();
        }

        public void SelectedGroupChanged() {
            ResetAllFieldsVisibility();
        }

        /// <summary>
        /// The menu is looked up as a resource and anchored to the clicked button before it opens;
        /// if the resource is missing, nothing happens.
        /// </summary>
        private void ShowPayloadOptionsMenu(object sender, RoutedEventArgs e) {
            if (sender is Button optionsButton) {
                if (TryFindResource("PayloadOptionsMenu") is ContextMenu contextMenu) {
                    contextMenu.PlacementTarget = optionsButton;
                    contextMenu.IsOpen = true;
                }
            }
        }

        private void SetPayloadAsManagedClientForcedCommandCanDo(object sender, CanExecuteRoutedEventArgs e) {
            // Without a PayloadViewModel, CanExecute keeps its default of false.
            if (DataContext is not PayloadViewModel payloadViewModel) {
                return;
            }

            e.CanExecute = payloadViewModel.ManagedClientConversionPossible;
        }

        private void SetPayloadAsManagedClientSetOnceCommandCanDo(object sender, CanExecuteRoutedEventArgs e) {
            // Same condition as the forced variant: both modes depend on
            // ManagedClientConversionPossible.
            if (DataContext is not PayloadViewModel payloadViewModel) {
                return;
            }

            e.CanExecute = payloadViewModel.ManagedClientConversionPossible;
        }

        private void SetPayloadAsGeneralCommandExecute(object sender, ExecutedRoutedEventArgs e) {
            if (DataContext is not PayloadViewModel payloadViewModel) {
                return;
            }

            // Passes null as the mode, where the sibling handlers pass mcxForce or mcxSetOnce.
            payloadViewModel.ApplyNewMCXMode(null);
        }

        private void SetPayloadAsManagedClientForcedCommandExecute(object sender, ExecutedRoutedEventArgs e) {
            if (DataContext is not PayloadViewModel payloadViewModel) {
                return;
            }

            payloadViewModel.ApplyNewMCXMode(Payload.MCXMode.mcxForce);
        }

        private void SetPayloadAsManagedClientSetOnceCommandExecute(object sender, ExecutedRoutedEventArgs e) {
            if (DataContext is not PayloadViewModel payloadViewModel) {
                return;
            }

            payloadViewModel.ApplyNewMCXMode(Payload.MCXMode.mcxSetOnce);
        }

        private void PopulateDSefaultValuesCommandExecute(object sender, ExecutedRoutedEventArgs e) {
            // Routes the command to PopulateDefaultValues, including its visibility reset.
            PopulateDefaultValues();
        }
    }
}
