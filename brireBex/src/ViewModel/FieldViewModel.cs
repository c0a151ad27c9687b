/*
 * Exposes one preference key to a field view. Texts come from the key's Prototype, and visibility
 * flags combine the key with the current FieldDisplaySettings, falling back to showing when no
 * settings exist. Assigning PreferenceKey moves the RequiredChanged subscription to the new key,
 * builds a fresh FieldValidator whose PropertyChanged events are forwarded, and then reruns
 * FieldDisplaySettingsChanged. Assigning FieldDisplaySettings recomputes the highlighted-term
 * ranges, ShowKeyName and ShowFieldPlatforms. Getters without setters, such as ShowRequirementTag,
 * reach listeners only through explicit notifications raised here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using brireBex.Helpers;
using brireBex.Model;
using brireBex.Settings_Objects;

namespace brireBex.ViewModel
{
    public class FieldViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private PreferenceKey preferenceKey;
        private FieldDisplaySettings fieldDisplaySettings;
        private FieldValidator fieldValidator;
        private bool showKeyName;

        public PreferenceKey PreferenceKey 
        { 
            get => preferenceKey; 
            set
            {
                // The old key is captured before SetProperty so PreferenceKeyChanged can
                // unsubscribe from it; PreferenceKeyChanged runs even when the same key is
                // assigned again, which rebuilds the validator.
                var oldPreferenceKey = preferenceKey;
                SetProperty(ref preferenceKey, value);
                PreferenceKeyChanged(oldPreferenceKey);
            }
        }
        public FieldDisplaySettings FieldDisplaySettings
        {
            get => fieldDisplaySettings;
            set
            {
                // Held so FieldDisplaySettingsChanged can compare old and new values and notify
                // only what differs.
                var oldSettings = fieldDisplaySettings;
                SetProperty(ref fieldDisplaySettings, value);
                FieldDisplaySettingsChanged(oldSettings);
            }
        }
        /// <summary>
        /// Replaced whenever PreferenceKey is assigned; null when no key is set.
        /// </summary>
        public FieldValidator FieldValidator { get => fieldValidator; 
            private set
            {
                SetProperty(ref fieldValidator, value);
            } 
        }


        public string Title { get => PreferenceKey?.Prototype.Title; }
        public string FieldDescription { get => PreferenceKey?.Prototype.DescriptionLine; }
        public string KeyName { get => PreferenceKey?.Prototype.Name; }

        public bool ShowKeyName { get => showKeyName; set
            {
                SetProperty(ref showKeyName, value);
            }
        }
        public bool ShowRequirementTag
        {
            get
            {
                // False unless the key exists and is required; when it is, a missing settings
                // object counts as showing the tag.
                if (!(PreferenceKey?.Required ?? false)) { return false; }
                return FieldDisplaySettings?.ShowRequirementTag ?? true;
            }
        }
        public bool ShowSupervisionTag
        {
            get
            {
                if (!(PreferenceKey?.Prototype.RequiresSupervision ?? false)) { return false; }
                return FieldDisplaySettings?.ShowSupervisionTag ?? true;
            }
        }

        
        private bool showFieldPlatforms = true;
        public bool ShowFieldPlatforms { get => showFieldPlatforms; set
            {
                SetProperty(ref showFieldPlatforms, value);
            }
        }
        public bool ShowDocumentationButton
        {
            get
            {
                // With no documentation uri the button is hidden whatever the settings say.
                if (PreferenceKey?.Prototype.DocumentationUri == null) { return false; }
                return FieldDisplaySettings?.ShowPropertyDocumentationButton ?? true;
            }
        }



        /// <summary>
        /// Initialized empty so the Count checks below work before any term is applied.
        /// </summary>
        private List<NORSANEXRange> highlightedTermMatchesTitle = new List<NORSANEXRange>();
        public List<NORSANEXRange> HighlightedTermMatchesTitle { get => highlightedTermMatchesTitle; set
            {
                SetProperty(ref highlightedTermMatchesTitle, value);
            }
        }

        private List<NORSANEXRange> highlightedTermMatchesName = new List<NORSANEXRange>();
        public List<NORSANEXRange> HighlightedTermMatchesName { get => highlightedTermMatchesName; set
            {
                SetProperty(ref highlightedTermMatchesName, value);
            }
        }

        private List<NORSANEXRange> highlightedTermMatchesDescription = new List<NORSANEXRange>();
        public List<NORSANEXRange> HighlightedTermMatchesDescription { get => highlightedTermMatchesDescription; set
            {
                SetProperty(ref highlightedTermMatchesDescription, value);
            }
        }


        public bool AreAllDetailsHidden { get
            {
                // True only when all five detail flags are false, e.g. for a key that is not
                // required, has no supervision or documentation, has platforms hidden and has no
                // name match.
                return !ShowKeyName && !ShowRequirementTag && !ShowSupervisionTag && !ShowFieldPlatforms && !ShowDocumentationButton;
            }
        }

        #region Property Helpers

        private void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return without raising PropertyChanged; for lists this is reference
            // equality, so any new list instance notifies.
            if (EqualityComparer<T>.Default.Equals(storage, value)) { 
                return;
            }

            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void PreferenceKeyChanged(PreferenceKey oldPreferenceKey)
        {
            if (oldPreferenceKey != null)
            {
                oldPreferenceKey.RequiredChanged -= PreferenceKey_RequirementChanged;
            }

            // Title, FieldDescription, KeyName and the tag getters have no backing fields, so they
            // are raised here by name after the key changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Title))); 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.FieldDescription))); 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.KeyName))); 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowSupervisionTag))); 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowRequirementTag))); 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowDocumentationButton))); 

            if (FieldValidator != null)
            {
                // Detaching from the old validator before replacing it keeps its events from being
                // forwarded after the key changes.
                FieldValidator.PropertyChanged -= FieldValidationStatusChanged;
            }

            if (PreferenceKey != null)
            {
                PreferenceKey.RequiredChanged += PreferenceKey_RequirementChanged;

                FieldValidator = new FieldValidator(PreferenceKey);
                FieldValidator.PropertyChanged += FieldValidationStatusChanged;
            }
            else
            {
                FieldValidator = null;
            }

            // Recompute the values derived from both the key and the current display settings.
            FieldDisplaySettingsChanged(null);
        }

        private void FieldValidationStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the validator's event with the validator as sender and its original
            // property name unchanged.
            PropertyChanged?.Invoke(FieldValidator, e);
        }

        private void FieldDisplaySettingsChanged(FieldDisplaySettings oldSettings)
        {
            // Same reference, or both null, means nothing to recompute; when PreferenceKeyChanged
            // passes null, this returns at once if FieldDisplaySettings is also null.
            if (FieldDisplaySettings == oldSettings) { return; }


            if (FieldDisplaySettings?.HighlightedTerm != oldSettings?.HighlightedTerm)
            {
                if (PreferenceKey?.Prototype.Title is string title)
                {
                    var newTermRanges = AllTermRanges(title);
                    // Comparing by sequence avoids assigning a new but identical list, which
                    // SetProperty would treat as a change since lists compare by reference.
                    if (!newTermRanges.SequenceEqual(HighlightedTermMatchesTitle))
                    {
                        HighlightedTermMatchesTitle = newTermRanges;
                    }
                }
                if (PreferenceKey?.Prototype.DescriptionLine is string description)
                {
                    var newTermRanges = AllTermRanges(description);
                    if (!newTermRanges.SequenceEqual(HighlightedTermMatchesDescription))
                    {
                        HighlightedTermMatchesDescription = newTermRanges;
                    }
                }
                if (PreferenceKey?.Prototype.Name is string key)
                {
                    var newTermRanges = AllTermRanges(key);
                    if (!newTermRanges.SequenceEqual(HighlightedTermMatchesName))
                    {
                        HighlightedTermMatchesName = newTermRanges;
                    }
                }
            }

            // A name match forces the key name visible even when settings hide it or are null.
            ShowKeyName = (FieldDisplaySettings?.ShowFieldName ?? false) || HighlightedTermMatchesName.Count > 0;

            if (FieldDisplaySettings?.ShowSupervisionTag != oldSettings?.ShowSupervisionTag)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowSupervisionTag)));
            }
            if (FieldDisplaySettings?.ShowRequirementTag != oldSettings?.ShowRequirementTag)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowRequirementTag)));
            }


            var showPlatformTag = FieldDisplaySettings?.ShowPlatformTag ?? true;

            var showPlatformTagOnlyWhenDifferent = FieldDisplaySettings?.ShowPlatformTagOnlyWhenDifferent ?? true;
            
            // Platform tags need both platform data on the key and ShowPlatformTag, which defaults
            // to true.
            if (PreferenceKey?.SupportedPlatforms is SupportedPlatforms supportedPlatforms && showPlatformTag)
            {
                if (showPlatformTagOnlyWhenDifferent)
                {
                    // In this mode the tag shows only when the key's platforms differ, by !=, from
                    // those of its payload's domain prototype.
                    ShowFieldPlatforms = supportedPlatforms != PreferenceKey?.Payload?.DomainPrototype.SupportedPlatforms;
                }
                else
                {
                    ShowFieldPlatforms = true;
                }
            }
            else
            {
                ShowFieldPlatforms = false;
            }



            if (FieldDisplaySettings?.ShowPropertyDocumentationButton != oldSettings?.ShowPropertyDocumentationButton)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowDocumentationButton)));
            }

            // Always raised, since any of the five flags it reads may have changed above.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.AreAllDetailsHidden)));
        }

        private void PreferenceKey_RequirementChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowRequirementTag)));
            // AreAllDetailsHidden is raised only when settings allow the requirement tag;
            // otherwise ShowRequirementTag stays false and the combined flag cannot change.
            if (FieldDisplaySettings?.ShowRequirementTag ?? true)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.AreAllDetailsHidden)));
            }
        }


        #endregion

        #region Term Highlighting

        /// <summary>
        /// True when any of the three texts matched the highlighted term.
        /// </summary>
        public bool IsEvaluatingToHighlightedTerm { get => HighlightedTermMatchesName.Count > 0 || HighlightedTermMatchesTitle.Count > 0 || HighlightedTermMatchesDescription.Count > 0; }


        /// <summary>
        /// Generates a list of all ranges of a term in a fulltext.
        /// E.g. searching for 'foo' in 'foo bar foobar' returns [[0,3], [8,11]]
        /// Limited to terms of a minimum length.
        /// </summary>
        /// <param name="fullText">Full text to find term ranges in</param>
        /// <returns>Ranges of the term in fullText</returns>
        private List<NORSANEXRange> AllTermRanges(string fullText)
        {
            var ranges = new List<NORSANEXRange>();
            var lowerCaseTerm = FieldDisplaySettings?.HighlightedTerm;
            // Returns an empty list when no term is set, the term is shorter than
            // GlobalConstants.MinimumTermLengthForHighlighting, or the text is null.
            if (lowerCaseTerm is null || lowerCaseTerm.Length < GlobalConstants.MinimumTermLengthForHighlighting || fullText is null) { return ranges; }

            // Both sides are lowercased so matching ignores case.
            var lowerCaseFullText = fullText.ToLower();
            lowerCaseTerm = lowerCaseTerm.ToLower();

            while (true)
            {
                // Each search resumes at the end of the last match, so matches never overlap: aa
                // in aaaa yields locations 0 and 2. For foo in Foo bar foobar, the searches start
                // at 0, 3 and 11, finding 0 and 8, then nothing.
                var startLocation = ranges.Count() > 0 ? ranges.LastOrDefault().Location + ranges.LastOrDefault().Length : 0;
                if (startLocation >= lowerCaseFullText.Length) { break; }

                var searchRange = new NORSANEXRange
                {
                    Location = startLocation,
                    Length = fullText.Length - startLocation
                };

                var rangeOfFoundTerm = lowerCaseFullText.IndexOf(lowerCaseTerm, searchRange.Location);
                if (rangeOfFoundTerm == -1) { break; }

                ranges.Add(new NORSANEXRange
                {
                    Location = rangeOfFoundTerm,
                    Length = lowerCaseTerm.Length
                });
            }
            ranges.Sort(delegate (NORSANEXRange LHS, NORSANEXRange RHS)
            {
                return LHS.Location - RHS.Location;
            });

            return ranges;
        }

        #endregion
    }
}
