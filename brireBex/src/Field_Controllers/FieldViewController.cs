/*
 * Shows one preference field's title and description, highlights every case-insensitive match of a
 * search term in them, and wires up the field's unset, default and force-empty commands.
 * FieldDisplaySettingsChanged is the entry point: it recomputes the match ranges, decides whether
 * the title or description must be rebuilt, and rebuilds them at once only when the control is
 * loaded. Otherwise the TitleNeedsComposing and DescriptionNeedsComposing flags carry the work to
 * AwakeFromXaml, which runs on Loaded. ComposeAttributedString turns a string plus sorted ranges
 * into a Span of plain and highlighted runs, and the title may get the field's name appended in
 * monospace.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using brireBex.Model;
using System.Collections.Generic;
using brireBex.View_Controllers;
using brireBex.ViewModel;
using brireBex.Settings_Objects;
using brireBex.Resources;
using brireBex.Model.PlistElements;

namespace brireBex.Field_Controllers
{
    public class FieldViewController : UserControl
	{
        /// <summary>
        /// Static, so every instance shares one font object for the field-name appendix.
        /// </summary>
        private static FontFamily monospaceFontFamily = new FontFamily("Consolas");

        private FieldDisplaySettings FieldDisplaySettings;

        public PreferenceKey Field { get; private set; }
        private PayloadViewController OwningPayloadViewController;

        /// <summary>
        /// Set when highlights change while the control is not loaded, and cleared by the Apply
        /// methods once the text blocks have been rebuilt.
        /// </summary>
        private bool TitleNeedsComposing = false;
        private bool DescriptionNeedsComposing = false;

        protected TextBlock TitleTextBlock;
        protected TextBlock DescriptionTextBlock;

        /// <summary>
        /// Non-overlapping, ascending match ranges of the highlighted term, one list per text,
        /// produced by AllTermRanges.
        /// </summary>
        List<NORSANEXRange> HighlightedTermMatchesTitle = new List<NORSANEXRange>();
        List<NORSANEXRange> HighlightedTermMatchesName = new List<NORSANEXRange>();
        List<NORSANEXRange> HighlightedTermMatchesDescription = new List<NORSANEXRange>();

        /// <summary>
        /// True when the current term matches the title, the name or the description.
        /// </summary>
        public bool IsEvaluatingToHighlightedTerm
        {
            get
            {
                return (HighlightedTermMatchesName.Count > 0) || (HighlightedTermMatchesTitle.Count > 0) || (HighlightedTermMatchesDescription.Count > 0);
            }
        }

		public FieldViewController(PreferenceKey field)
		{
			Field = field;

            // Loaded can fire each time the control re-enters the visual tree, so AwakeFromXaml
            // separates one-time setup from the pending-compose checks.
            Loaded += AwakeFromXaml;

            CommandBindings.Add(new CommandBinding(GlobalCommands.UnsetOnProperty, UnsetOnPropertyCommandExecute, UnsetOnPropertyCommandCanDo));
            CommandBindings.Add(new CommandBinding(GlobalCommands.SetPropertyToDefaultValue, SetPropertyToDefaultValueCommandExecute, SetPropertyToDefaultValueCommandCanDo));
			CommandBindings.Add(new CommandBinding(GlobalCommands.ForceEmptyValue, ForceEmptyValueCommandExecute, ForceEmptyValueCommandCanDo));

            // Runs here so the RequiredChanged subscription is made once, when Field is first set.
            SetUpRequirementObservation();
		}

        bool FirstTimeLoading = true;
        /// <summary>
        /// On the first load it attaches the context menu, finds the owning payload controller and
        /// looks up the named text blocks, and on every load it applies any title or description
        /// rebuild deferred while unloaded.
        /// </summary>
        protected virtual void AwakeFromXaml(object sender, RoutedEventArgs e)
        {
            if (FirstTimeLoading)
            {
                FirstTimeLoading = false;

                if (this.TryFindResource("FieldContextMenu") is ContextMenu contextMenu)
                {
                    ContextMenu = contextMenu;
                }

                // A null background is not hit-tested in WPF, so a transparent brush lets
                // right-clicks anywhere on the control open the context menu.
                Background = new SolidColorBrush(Colors.Transparent);

                // Climbs the logical Parent chain to the nearest PayloadViewController, stopping
                // at the first ancestor that is not a FrameworkElement or at the top of the tree.
                DependencyObject PayLoadViewControllerCheck = Parent;
                while (null != PayLoadViewControllerCheck)
                {
                    if (PayLoadViewControllerCheck is PayloadViewController PayLoadViewController)
                    {
                        this.OwningPayloadViewController = PayLoadViewController;
                        break;
                    }
                    else
                    {
                        if (!(PayLoadViewControllerCheck is FrameworkElement FE))
                        {
                            break;
                        }
                        PayLoadViewControllerCheck = FE.Parent;
                    }
                }

			    if (PayLoadViewControllerCheck is PayloadViewController PayLoadViewController2)
			    {
				    this.OwningPayloadViewController = PayLoadViewController2;
			    }

                // These come from the XAML; if either is missing the Apply methods skip it through
                // their null-conditional calls.
                TitleTextBlock = FindName("_TitleTextBlock") as TextBlock;
                DescriptionTextBlock = FindName("_DescriptionTextBlock") as TextBlock;
            }

            if (TitleNeedsComposing)
            {
                ApplyComposedTitle();
            }

            if (DescriptionNeedsComposing)
            {
                ApplyComposedDescription();
            }
        }

        /// <summary>
        /// Returns true with no other work; FieldRequirementChanged is its caller here.
        /// </summary>
        public bool ValidateAndNotifyOfChange()
        {
            return true;
        }

        /// <summary>
        /// The target must already have a Binding on the property. A Binding that is in use cannot
        /// be changed in WPF, so a copy is made, the converter is set on the copy, and the old
        /// binding is cleared before the copy is applied.
        /// </summary>
        protected void Rebind(DependencyObject target, DependencyProperty dependencyProperty, System.Windows.Data.IValueConverter valueConverter)
        {
            System.Windows.Data.Binding existingBinding = System.Windows.Data.BindingOperations.GetBinding(target, dependencyProperty);
            System.Windows.Data.Binding newBinding = GetPathBindingCopy(existingBinding);
            newBinding.Converter = valueConverter;

            System.Windows.Data.BindingOperations.ClearBinding(target, dependencyProperty);
            System.Windows.Data.BindingOperations.SetBinding(target, dependencyProperty, newBinding);
        }

        /// <summary>
        /// Same copy, clear and set sequence as the converter overload, changing only the binding
        /// mode.
        /// </summary>
        protected void Rebind(DependencyObject target, DependencyProperty dependencyProperty, System.Windows.Data.BindingMode bindingMode)
        {
            System.Windows.Data.Binding existingBinding = System.Windows.Data.BindingOperations.GetBinding(target, dependencyProperty);
            System.Windows.Data.Binding newBinding = GetPathBindingCopy(existingBinding);
            newBinding.Mode = bindingMode;

            System.Windows.Data.BindingOperations.ClearBinding(target, dependencyProperty);
            System.Windows.Data.BindingOperations.SetBinding(target, dependencyProperty, newBinding);
		}

        /// <summary>
        /// Builds a fresh Binding that carries only the properties assigned below, so it can be
        /// modified before it is attached.
        /// </summary>
        System.Windows.Data.Binding GetPathBindingCopy(System.Windows.Data.Binding existingBinding)
        {
            var pathClone = new System.Windows.Data.Binding
            {
                AsyncState = existingBinding.AsyncState,
                BindingGroupName = existingBinding.BindingGroupName,
                BindsDirectlyToSource = existingBinding.BindsDirectlyToSource,
                Converter = existingBinding.Converter,
                ConverterCulture = existingBinding.ConverterCulture,
                ConverterParameter = existingBinding.ConverterParameter,
                ElementName = existingBinding.ElementName,
                FallbackValue = existingBinding.FallbackValue,
                IsAsync = existingBinding.IsAsync,
                Mode = existingBinding.Mode,
                NotifyOnSourceUpdated = existingBinding.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = existingBinding.NotifyOnTargetUpdated,
                NotifyOnValidationError = existingBinding.NotifyOnValidationError,
                Path = existingBinding.Path,
                StringFormat = existingBinding.StringFormat,
                TargetNullValue = existingBinding.TargetNullValue,
                UpdateSourceExceptionFilter = existingBinding.UpdateSourceExceptionFilter,
                UpdateSourceTrigger = existingBinding.UpdateSourceTrigger,
                ValidatesOnDataErrors = existingBinding.ValidatesOnDataErrors,
                ValidatesOnExceptions = existingBinding.ValidatesOnExceptions,
                XPath = existingBinding.XPath
            };

            return pathClone;
        }

        /// <summary>
        /// Returns early when the incoming settings equal the stored ones. Prior match state and
        /// the old ShowFieldName are captured before the settings are replaced, because the rebuild
        /// decisions compare old against new.
        /// </summary>
        public virtual void FieldDisplaySettingsChanged(FieldDisplaySettings newFieldDisplaySettings)
        {
            if (FieldDisplaySettings == newFieldDisplaySettings)
            {
                return;
            }

            // Match ranges are recomputed only when the highlighted term itself changed; a null
            // old settings counts as a change unless the new term is also null.
            bool isDisplayTimeToUpdateHighlightsInTitle = (FieldDisplaySettings?.HighlightedTerm != newFieldDisplaySettings.HighlightedTerm);
            bool wasEvaluatingToTitleHighlightedTerm = (HighlightedTermMatchesTitle.Count > 0);
            bool wasEvaluatingToNameHighlightedTerm = (HighlightedTermMatchesName.Count > 0);
            bool wasEvaluatingToDescriptionHighlightedTerm = (HighlightedTermMatchesDescription.Count > 0);

            bool oldShowFieldName = FieldDisplaySettings?.ShowFieldName ?? false;
            // Must be assigned before the AllTermRanges calls below, since AllTermRanges reads the
            // term from FieldDisplaySettings.
            FieldDisplaySettings = newFieldDisplaySettings;

            if (isDisplayTimeToUpdateHighlightsInTitle)
            {
                HighlightedTermMatchesTitle = AllTermRanges(Field.Prototype.Title);

                // A null name leaves the previous name matches in place.
                string fieldName = Field.Prototype.Name;
                if (null != fieldName)
                {
                    HighlightedTermMatchesName = AllTermRanges(fieldName);
                }

                HighlightedTermMatchesDescription = AllTermRanges(Field.Prototype.DescriptionLine);
            }

            // The title is rebuilt only if it matched before or matches now; a term change that
            // misses the title both times needs no work.
            bool isTimeToUpdateHighlightsInTitleCauseOfChangeInTitle = isDisplayTimeToUpdateHighlightsInTitle && (wasEvaluatingToTitleHighlightedTerm || (HighlightedTermMatchesTitle.Count > 0));

            // The name appendix is shown when ShowFieldName is set or when the name matches the
            // term, so a match can reveal the name even with ShowFieldName off.
            bool isEvaluatingToNameHighlightedTerm = ((HighlightedTermMatchesName.Count > 0) || (newFieldDisplaySettings.ShowFieldName));
            bool isTimeToUpdateHighlightsInTitleCauseOfChangeInName = isDisplayTimeToUpdateHighlightsInTitle && (wasEvaluatingToNameHighlightedTerm || (HighlightedTermMatchesName.Count > 0));
            bool isTimeToUpdateHighlightsInTitleCauseOfChangeInShowingFieldName = ((oldShowFieldName != isEvaluatingToNameHighlightedTerm));

            bool isTimeToUpdateHighlightsInDescriptionCauseOfChangeInDescription = isDisplayTimeToUpdateHighlightsInTitle && (wasEvaluatingToDescriptionHighlightedTerm || (HighlightedTermMatchesDescription.Count > 0));

            // ApplyComposedTitle reads ShowFieldName, so the stored settings are rebuilt from the
            // new ones and this computed flag whenever the two differ.
            if (FieldDisplaySettings.ShowFieldName != isEvaluatingToNameHighlightedTerm)
            {
                FieldDisplaySettings = new FieldDisplaySettings(newFieldDisplaySettings, isEvaluatingToNameHighlightedTerm);
            }

            // Check if need to rearrange highlights in title...
            TitleNeedsComposing = TitleNeedsComposing ||
                isTimeToUpdateHighlightsInTitleCauseOfChangeInName ||
                isTimeToUpdateHighlightsInTitleCauseOfChangeInShowingFieldName ||
                isTimeToUpdateHighlightsInTitleCauseOfChangeInTitle;
            // ...next check if need to rearrange highlight in description.
            DescriptionNeedsComposing |= isTimeToUpdateHighlightsInDescriptionCauseOfChangeInDescription;

            // If loaded, update title...
            if (IsLoaded)
            {
                if (TitleNeedsComposing)
                {
                    ApplyComposedTitle();
                }

                if (DescriptionNeedsComposing)
                {
                    ApplyComposedDescription();
                }
            }
        }

        /// <summary>
        /// Rebuilds the title from the highlighted title text, then adds the name appendix when
        /// ShowFieldName is set, and finally clears the pending flag.
        /// </summary>
        private void ApplyComposedTitle()
        {
            Span TitleString = ComposeAttributedString(Field.Prototype.Title, HighlightedTermMatchesTitle, AddHighlightingAttribute);
            if (FieldDisplaySettings.ShowFieldName)
            {
                TitleString.Inlines.Add(FieldNameAppendix());
            }

            TitleTextBlock?.Inlines.Clear();
            TitleTextBlock?.Inlines.Add(TitleString);

            TitleNeedsComposing = false;
        }

        /// <summary>
        /// Rebuilds the description from its highlighted ranges and clears the pending flag.
        /// </summary>
        private void ApplyComposedDescription()
        {
            Span DescriptionString = ComposeAttributedString(Field.Prototype.DescriptionLine, HighlightedTermMatchesDescription, AddHighlightingAttribute);
			DescriptionTextBlock?.Inlines.Clear();
			DescriptionTextBlock?.Inlines.Add(DescriptionString);

            DescriptionNeedsComposing = false;
        }

        /// <summary>
        /// Passed as the AddAttribute delegate, which is why it takes the inline by ref.
        /// </summary>
        protected void AddHighlightingAttribute(ref Inline run)
        {
            run.Background = GlobalConstants.FindHighlightColor;
            run.Foreground = SystemColors.ControlTextBrush;
        }

        /// <summary>
        /// Set on the appendix Span so its child runs inherit the font and grey colour, while
        /// highlighted runs keep their own local foreground.
        /// </summary>
        protected void AddFieldNameTextAttributes(Inline run)
        {
            run.FontFamily = monospaceFontFamily;
            run.Foreground = SystemColors.GrayTextBrush;
        }

        protected delegate void AddAttribute(ref Inline run);
        /// <summary>
        /// Ranges must be sorted and non-overlapping, and any range starting at or beyond the
        /// string's end is skipped. For example, "Allow all" with ranges (0,2) and (6,2) gives a
        /// highlighted "Al", a plain "low ", a highlighted "al" and a trailing plain "l".
        /// </summary>
        protected Span ComposeAttributedString(string plainString, List<NORSANEXRange> ranges, AddAttribute attributer)
        {
            Span composed = new Span();

            int previousRangeEnd = 0;
            foreach (NORSANEXRange highlightedRange in ranges)
            {
                if (highlightedRange.Location < plainString.Length)
                {
                    if (previousRangeEnd < highlightedRange.Location)
                    {
                        var plainRun = new Run(plainString.Substring(previousRangeEnd, highlightedRange.Location - previousRangeEnd));
                        composed.Inlines.Add(plainRun);
                    }

                    Inline highightedRun = new Run(plainString.Substring(highlightedRange.Location, Math.Min(highlightedRange.Length, plainString.Length - (previousRangeEnd))));
                    attributer(ref highightedRun);
                    composed.Inlines.Add(highightedRun);
                    previousRangeEnd = highlightedRange.Location + Math.Min(highlightedRange.Length, plainString.Length - (previousRangeEnd));
                }
            }

            if (previousRangeEnd < plainString.Length)
            {
                var plainRun = new Run(plainString.Substring(previousRangeEnd));
                composed.Inlines.Add(plainRun);
            }
            return composed;
        }

        /// <summary>
        /// Produces " (name)" with the name's matches highlighted, or an empty Span when the
        /// prototype has no name.
        /// </summary>
        Span FieldNameAppendix()
        {
            var appendix = new Span();

            string fieldName = Field.Prototype.Name;
            if (null == fieldName)
            {
                return appendix;
            }

            var fieldNameText = ComposeAttributedString(fieldName, HighlightedTermMatchesName, AddHighlightingAttribute);

            appendix.Inlines.Add(new Run(" ("));
            appendix.Inlines.Add(fieldNameText);
            appendix.Inlines.Add(new Run(")"));

            AddFieldNameTextAttributes(appendix);
            return appendix;
        }

        /// <summary>
        /// Scans left to right for the lower-cased term, starting each search at the end of the
        /// previous match so matches never overlap. If the term is null or shorter than the minimum
        /// length, the list is empty. For example, "Allow all" and "al" give (0,2), then (6,2), and
        /// the search from 8 finds nothing.
        /// </summary>
        List<NORSANEXRange> AllTermRanges(string fullText)
        {
            List<NORSANEXRange> termRanges = new List<NORSANEXRange>();
            string searchTerm = FieldDisplaySettings.HighlightedTerm;

            if (null == searchTerm || searchTerm.Length < GlobalConstants.MinimumTermLengthForHighlighting)
            {
                return termRanges;
            }

            string fulltextLowerCase = fullText.ToLower();
            string searchTermLowerCase = searchTerm.ToLower();

            while (true)
            {
                int minimumIndex;
                if (termRanges.Count > 0)
                {
                    minimumIndex = termRanges.LastOrDefault().Location + termRanges.LastOrDefault().Length;
                }
                else
                {
                    minimumIndex = 0;
                }

                if (minimumIndex >= fulltextLowerCase.Length)
                {
                    break;
                }

                NORSANEXRange textRange = new NORSANEXRange()
                {
                    Location = minimumIndex,
                    Length = fullText.Length - minimumIndex
                };
                int termIndexEval = fulltextLowerCase.IndexOf(searchTermLowerCase, textRange.Location);
                if (termIndexEval == -1)
                {
                    break;
                }

                termRanges.Add(new NORSANEXRange()
                {
                    Location = termIndexEval,
                    Length = searchTermLowerCase.Length
                });
            }

            // The loop already yields ascending locations, so this sort keeps the order
            // ComposeAttributedString relies on.
            termRanges.Sort((LHS, RHS) =>
            {
                return LHS.Location - RHS.Location;
            });

            return termRanges;
        }


		/// <summary>
		/// Unsetting is allowed only when the field is not excluded by a conditional, has a value
		/// and its prototype is not a ghost.
		/// </summary>
		private void UnsetOnPropertyCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !Field.ExcludedDisabledByConditional && (null != Field.Value && !Field.Prototype.Ghost);
		}

		private void SetPropertyToDefaultValueCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
		{
			// Disabled when the field is already at its default value, so the command is never
			// offered as a no-op.
			e.CanExecute = !Field.ExcludedDisabledByConditional && (Field.CanSetDefaultValue() && !Field.IsSetToDefaultValue());
		}

		private void ForceEmptyValueCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled when the value is null or non-empty, that is, whenever it is not already a
			// non-nil empty value.
			e.CanExecute = !Field.ExcludedDisabledByConditional && Field.CanSetNonNilEmptyValue() && (Field.IsValueNull || !Field.IsValueEmpty);
		}

		private void UnsetOnPropertyCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
            Field.Value = null;
		}

		private void SetPropertyToDefaultValueCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			Field.SetDefaultValue();
		}

		private void ForceEmptyValueCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			Field.SetNonNilEmptyValue();
		}

		/// <summary>
		/// Invoked when the requirement status of the field changes
		/// </summary>
		protected virtual void FieldRequirementChanged()
		{
			// Validation runs only when the field has stopped being required.
			if (null != Field)
			{
                if(!Field.Required)
                {
					ValidateAndNotifyOfChange();
				}
			}
		}

        /// <summary>
        /// Sets up observation to know when the field conditionals affect its requiredness
        /// </summary>
        protected virtual void SetUpRequirementObservation()
        {
            // Subscribes only when requiredness can change, either through a conditional
            // requirement type or through any conditional whose kind is Requirement. The "== true"
            // comparison makes a null Conditionals list count as false.
            if (Field?.RequirementType == PreferenceKey.RequirementTypes.Conditional || (Field?.Conditionals?.Any(conditional => conditional.Prototype.Kind == brireBex.Prototype.PFMConditionalPrototype.Kinds.Requirement) == true))
            {
                Field.RequiredChanged += () => FieldRequirementChanged();
            }
        }
    }
}
