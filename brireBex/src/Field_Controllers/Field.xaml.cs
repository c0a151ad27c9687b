/*
 * A WPF control that shows one preference key: its editing instrument plus its title, description
 * and key name, with search matches highlighted. The constructor registers the field-level
 * commands and installs a FieldViewModel as DataContext. It then calls SetUpPreferenceKey, which
 * picks and adds the instrument and forces a first render of the texts. From then on,
 * FieldViewModelPropertyChanged rebuilds a title, description or name TextBlock through UpdateText
 * and ComposeAttributedString whenever the matching highlight ranges change. On its first Loaded
 * event, AwakeFromXaml attaches the context menu and finds the enclosing PayloadViewController,
 * which is told about ProminentError changes.
 */
using NORSANEX.AttributedString;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using brireBex.Helpers;
using brireBex.Instruments;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.Settings_Objects;
using brireBex.View_Controllers;
using brireBex.ViewModels;
using Attribute = NORSANEX.AttributedString.Attribute;
using Color = ViewKit.Color;
using Instrument = brireBex.Instruments.Instrument;
using UserControl = System.Windows.Controls.UserControl;

namespace brireBex.Field_Controllers
{
    /// <summary>
    ///     Base Field View Controller encapsulating all shared functionality between traditional Fields and Managed-Block's
    ///     (i.e. TitledFields).
    /// </summary>
    public partial class Field : UserControl
    {
        /// <summary>
        /// Shared monospace font, used only in the key-name highlight attributes below.
        /// </summary>
        private static readonly FontFamily monospaceFontFamily = new FontFamily("Consolas");

        /// <summary>
        /// Assigned once in the constructor; the command handlers and can-execute checks read it.
        /// </summary>
        public PreferenceKey PreferenceKey { get; private set; }

        /// <summary>
        /// Set to true by SetUpPreferenceKey when the key gets a boolean instrument; the title is
        /// then drawn into that instrument's TextBlock instead of _Title.
        /// </summary>
        public static readonly DependencyProperty HostingBooleanInstrumentProperty =
            DependencyProperty.Register("HostingBooleanInstrument", typeof(bool), typeof(Field),
                new PropertyMetadata(false));

        public bool HostingBooleanInstrument
        {
            get => (bool)GetValue(HostingBooleanInstrumentProperty);
            set => SetValue(HostingBooleanInstrumentProperty, value);
        }

        protected delegate void AddAttribute(ref Inline run);

        /// <summary>
        /// Applied to the matched ranges of the title and the description.
        /// </summary>
        private static readonly Dictionary<Attribute, object> HighlightingAttributes =
            new Dictionary<Attribute, object>
            {
                { Attribute.BackgroundColor, GlobalConstants.FindHighlightColor },
                { Attribute.ForegroundColor, SystemColors.ControlTextBrush }
            };

        /// <summary>
        /// Resolved once, when the type is initialised, from the appearance current at that moment.
        /// </summary>
        private static SolidColorBrush fieldNameColor =
            Color.ProvideColor("Secondary", ViewKit.Appearance.Shared.CurrentVisualAppearance);

        /// <summary>
        /// Static initialisers run in textual order, so monospaceFontFamily and fieldNameColor
        /// above must stay declared before this dictionary or it would capture null values.
        /// </summary>
        private static readonly Dictionary<Attribute, object> HighlightingFieldNameAttributes =
            new Dictionary<Attribute, object>
            {
                { Attribute.BackgroundColor, GlobalConstants.FindHighlightColor },
                { Attribute.Font, monospaceFontFamily },
                { Attribute.ForegroundColor, fieldNameColor }
            };

        public Field(PreferenceKey preferenceKey)
        {
            PreferenceKey = preferenceKey;

            // Loaded can fire again when the control re-enters the visual tree, so AwakeFromXaml
            // guards its work with FirstTimeLoading.
            Loaded += AwakeFromXaml;

            // 'Unset property', 'Set to default', and 'Set empty' commands are handled at the Field level; whether
            //   they are available depends on the preference key's prototype and its current value.
            CommandBindings.Add(new CommandBinding(GlobalCommands.UnsetOnProperty, UnsetOnPropertyCommandExecute, UnsetOnPropertyCommandCanDo));
            CommandBindings.Add(new CommandBinding(GlobalCommands.SetPropertyToDefaultValue, SetPropertyToDefaultValueCommandExecute, SetPropertyToDefaultValueCommandCanDo));
            CommandBindings.Add(new CommandBinding(GlobalCommands.ForceEmptyValue, ForceEmptyValueCommandExecute, ForceEmptyValueCommandCanDo));
            // The field menu's info item shows the key's documentation and availability in a popover.
            CommandBindings.Add(new CommandBinding(GlobalCommands.OpenInfoPopover, (sender, e) =>
                new NORSANEX.UICustom.Popover.PopoverWindow { Owner = Window.GetWindow(this), PopoverContent = new InfoPanel.InfoPanel { DataContext = new InfoPanel.InfoPanelViewModel(PreferenceKey) } }.ShowRelativeToElement(this)));

            // Must run before SetUpPreferenceKey, which uses the named elements _InstrumentGrid,
            // _StackPanel, _Description and _detailsRow.
            InitializeComponent();

            var fieldViewModel = new FieldViewModel();
            fieldViewModel.PropertyChanged += FieldViewModelPropertyChanged;
            // SetUpPreferenceKey returns early unless DataContext is a FieldViewModel, so this
            // assignment has to come first.
            DataContext = fieldViewModel;

            SetUpPreferenceKey(preferenceKey);
        }
        
        private bool FirstTimeLoading = true;

        protected virtual void AwakeFromXaml(object sender, RoutedEventArgs e)
        {
            // Ensure to run this code just once.
            if (FirstTimeLoading)
            {
                FirstTimeLoading = false;

                // 1. Attach context menu to the UserControl itself.
                if (TryFindResource("FieldContextMenu") is ContextMenu fieldContextMenu)
                    ContextMenu = fieldContextMenu;

                // 2. Allow a right-mouse down event to occur anywhere along the Field. What we want to avoid is the
                //    context menu _not opening_ if the user right-clicks to the right of the field's frontmost
                //    control rather than on it.
                Background = new SolidColorBrush(Colors.Transparent);

                // 3. Find the owning payload view controller.
                DependencyObject parent = Parent;
                // Climbs logical parents and stops at the first PayloadViewController, or at a
                // parent that is not a FrameworkElement.
                while (parent != null)
                {
                    if (parent is PayloadViewController payloadViewController)
                    {
                        OwningPayloadViewController = payloadViewController;
                        break;
                    }
                    if (!(parent is FrameworkElement frameworkElement)) break;
                    parent = frameworkElement.Parent;
                }
                if (parent is PayloadViewController foundViewController) OwningPayloadViewController = foundViewController;
            }
        }

        /// <summary>
        /// Stays null until loading finds an enclosing PayloadViewController; the validation
        /// forwarding uses ?. for that case.
        /// </summary>
        private PayloadViewController OwningPayloadViewController;
        
        /// <summary>
        /// Adds the same attributes to each range of the plain string. For example, "Font size"
        /// with ranges [(0,4)] highlights "Font". Null ranges yield an unattributed span.
        /// </summary>
        protected Span ComposeAttributedString(string plainString,
            List<NORSANEXRange> ranges, Dictionary<Attribute, object> attributes)
        {
            var attributedString = new AttributedString(plainString);
            
            if (ranges != null)
                foreach (var range in ranges)
                    attributedString.AddAttributes(attributes, range.Location, range.Length);

            return AttributedStringWPF.Inlines(attributedString);
        }

        private void UnsetOnPropertyCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unset is offered only when no conditional disables the key, a value exists, and the
            // prototype is not a Ghost.
            e.CanExecute = !PreferenceKey.ExcludedDisabledByConditional && PreferenceKey.Value != null && !PreferenceKey.Prototype.Ghost;
        }

        private void SetPropertyToDefaultValueCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled when the key is already at its default value, so the command never
            // re-applies the same default.
            e.CanExecute = !PreferenceKey.ExcludedDisabledByConditional && PreferenceKey.CanSetDefaultValue() && !PreferenceKey.IsSetToDefaultValue();
        }

        private void ForceEmptyValueCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Offered when the value is null or non-empty, that is, whenever it is not already an
            // empty non-nil value.
            e.CanExecute = !PreferenceKey.ExcludedDisabledByConditional && PreferenceKey.CanSetNonNilEmptyValue() && (PreferenceKey.IsValueNull || !PreferenceKey.IsValueEmpty);
        }

        private void UnsetOnPropertyCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // A null Value is what marks the key as unset.
            PreferenceKey.Value = null;
        }

        private void SetPropertyToDefaultValueCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            PreferenceKey.SetDefaultValue(false);
        }

        private void ForceEmptyValueCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            PreferenceKey.SetNonNilEmptyValue();
        }

        /// <summary>
        /// Ignored when DataContext is not a FieldViewModel.
        /// </summary>
        public void FieldDisplaySettingsChanged(FieldDisplaySettings newFieldDisplaySettings)
        {
            if (DataContext is FieldViewModel fieldViewModel)
                fieldViewModel.FieldDisplaySettings = newFieldDisplaySettings;
        }

        private InstrumentFactory.Types instrumentType;

        private void SetUpPreferenceKey(PreferenceKey preferenceKey)
        {
            instrumentType = InstrumentFactory.GetInstrumentTypeForKeyPrototype(preferenceKey.Prototype, false);
            
            // Clears any earlier instrument, so a repeated call replaces it instead of stacking a
            // second one.
            _InstrumentGrid.Children.Clear();

            if (!(DataContext is FieldViewModel fieldViewModel)) return;
            fieldViewModel.PreferenceKey = preferenceKey;
            
            // Deal with array subkeys and their sub-instrument children here.
            if (instrumentType == InstrumentFactory.Types.Array && preferenceKey.Prototype.Subkeys != null && preferenceKey.Prototype.Subkeys.Count > 1 /* i.e. not an array of scalars */)
            {
                // Each ArrayInstrument gets the index of the subkey prototype it renders. Three
                // subkeys give three instruments with indices 0, 1 and 2, stacked vertically 20
                // units apart.
                int index = 0;
                var unitedInstruments = new ViewKit.SpacingStackPanel {Spacing = 20, Orientation = Orientation.Vertical};
                foreach (PFMKeyPrototype subkeyPrototype in preferenceKey.Prototype.Subkeys)
                {
                    var subarrayInstrument = InstrumentFactory.GetInstrumentOfType(instrumentType);
                    if (subarrayInstrument is ArrayInstrument arrayInstrument) arrayInstrument.UnderlyingSubkeyPrototypeIndex = index;
                    // Every sub-instrument binds to the same preference key and differs only by
                    // its subkey index.
                    subarrayInstrument.DataContext = preferenceKey;
                    unitedInstruments.Children.Add(subarrayInstrument);
                    index++;
                }
                _InstrumentGrid.Children.Add(unitedInstruments);
            }
            else
            {
                var instrument = InstrumentFactory.GetInstrumentOfType(instrumentType);
                
                // For booleans, the description moves to just before _detailsRow, and its
                // visibility follows ShowBooleanDescription.
                if (instrumentType == InstrumentFactory.Types.Boolean)
                {
                    HostingBooleanInstrument = true;
                    
                    _StackPanel.Children.Remove(_Description);
                    // The index is taken after the removal, so the insertion position counts
                    // children without the description.
                    int index = _StackPanel.Children.IndexOf(_detailsRow);
                    _StackPanel.Children.Insert(index, _Description);
                    _Description.SetBinding(VisibilityProperty, new Binding(nameof(FieldViewModel.ShowBooleanDescription)) { Converter = new BooleanToVisibilityConverter() });
                }
                
                instrument.DataContext = preferenceKey;
                _InstrumentGrid.Children.Add(instrument);
            }

            // A synthetic "PreferenceKey" change matches all three cases in the handler below,
            // which renders title, description and name once.
            FieldViewModelPropertyChanged(DataContext, new PropertyChangedEventArgs("PreferenceKey"));
        }

        private void FieldViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forward field validation status changes to the owning view controller.
            if (sender is FieldValidator && e.PropertyName == "ProminentError")
            {
                // Returns right away, so a validator event never reaches the highlight updates
                // below.
                OwningPayloadViewController?.FieldValidationStatusChanged();
                return;
            }

            // 1a. Highlighted Title update.
            if (sender == DataContext && (e.PropertyName == "HighlightedTermMatchesTitle" || e.PropertyName == "PreferenceKey"))
            {
                // This could be the Field's own title or the title of a hosted BooleanInstrument.
                TextBlock titleTextBlock = null;

                if (HostingBooleanInstrument)
                {
                    // In the boolean case the instrument is the only child of _InstrumentGrid, so
                    // checking index 0 is enough.
                    if (_InstrumentGrid.Children.Count > 0 && _InstrumentGrid.Children[0] is BooleanInstrument booleanInstrument)
                        titleTextBlock = booleanInstrument._TitleTextBlock;
                }
                else
                {
                    titleTextBlock = _Title;
                }

                // If the boolean instrument is missing, titleTextBlock stays null and the title is
                // left unchanged.
                if (titleTextBlock != null) UpdateText(titleTextBlock, (DataContext as FieldViewModel)?.PreferenceKey.Prototype.Title, (DataContext as FieldViewModel)?.HighlightedTermMatchesTitle, HighlightingAttributes);
            }
            // 1b. Highlighted Description update.
            if (sender == DataContext && (e.PropertyName == "HighlightedTermMatchesDescription" || e.PropertyName == "PreferenceKey"))
            {
                UpdateText(_Description, (DataContext as FieldViewModel)?.PreferenceKey.Prototype.DescriptionLine, (DataContext as FieldViewModel)?.HighlightedTermMatchesDescription, HighlightingAttributes);
            }
            // 1c. Highlighted Name update.
            if (sender == DataContext && (e.PropertyName == "HighlightedTermMatchesName" || e.PropertyName == "PreferenceKey"))
            {
                // The key name uses the monospace, secondary-colour attributes instead of the
                // plain highlight set.
                UpdateText(_KeyName, (DataContext as FieldViewModel)?.PreferenceKey.Prototype.Name, (DataContext as FieldViewModel)?.HighlightedTermMatchesName, HighlightingFieldNameAttributes);
            }
        }

        private void UpdateText(TextBlock textBlock, string plainString, List<NORSANEXRange> ranges, Dictionary<Attribute, object> attributes)
        {
            // Clearing first makes each call replace the previous inlines; a null string leaves
            // the block empty.
            textBlock?.Inlines.Clear();
            if (plainString != null)
            {
                var attributedSpan = ComposeAttributedString(plainString, ranges, attributes);
                textBlock?.Inlines.Add(attributedSpan);
            }
        }
    }
}
