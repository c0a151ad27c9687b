/*
 * Presents one preference field's header. It exposes the title, description and key name from the
 * key's prototype, and decides which tags are visible from the display settings. It also computes
 * case-insensitive ranges where the highlighted search term occurs. Assigning PreferenceKey moves
 * the RequiredChanged subscription to the new key, builds a new FieldValidator and forwards its
 * change events. Assigning FieldDisplaySettings recomputes only what differs from the previous
 * settings. Both paths end in UpdateKeyNameAndPlatformsVisibility, which sets ShowKeyName and
 * ShowFieldPlatforms and then announces AreAllDetailsHidden.
 */
using brireBex.Field_Controllers;
using brireBex.Model;
using brireBex.Helpers;
using brireBex.Field_Controllers;
using brireBex.Settings_Objects;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace brireBex.ViewModels
{
	public class FieldViewModel : INotifyPropertyChanged
	{
		private bool showFieldPlatforms = true;
		private List<NORSANEXRange> highlightedTermMatchesTitle = new List<NORSANEXRange>();
		private List<NORSANEXRange> highlightedTermMatchesName = new List<NORSANEXRange>();
		private List<NORSANEXRange> highlightedTermMatchesDescription = new List<NORSANEXRange>();

		private PreferenceKey preferenceKey;
		public PreferenceKey PreferenceKey
		{
			get { return preferenceKey; }
			set 
			{
				// The old key is captured before the store so its handler can be detached.
				// PreferenceKeyChanged runs even when the same key is assigned again; it then
				// detaches and reattaches the handler and builds a new validator.
				PreferenceKey old = preferenceKey;
				SetProperty(ref preferenceKey, value);
				PreferenceKeyChanged(old);
			}
		}

		private FieldDisplaySettings fieldDisplaySettings;
		public FieldDisplaySettings FieldDisplaySettings
		{
			get { return fieldDisplaySettings; }
			set
			{
				FieldDisplaySettings old = fieldDisplaySettings;
				SetProperty(ref fieldDisplaySettings, value);
				FieldDisplaySettingsChanged(old);
			}
		}

		private FieldValidator fieldValidator;

		public FieldValidator FieldValidator
		{
			get { return fieldValidator; }
			private set { SetProperty(ref fieldValidator, value); }
		}

		/// <summary>
		/// These are null when no key is set. Their change notifications are raised by hand in
		/// PreferenceKeyChanged because they have no backing fields.
		/// </summary>
		public string Title { get { return PreferenceKey?.Prototype.Title; } }
		public string FieldDescription { get { return PreferenceKey?.Prototype.DescriptionLine; } }
		public string KeyName { get { return PreferenceKey?.Prototype.Name; } }

		private bool showKeyName;
		public bool ShowKeyName { get { return showKeyName; } set { SetProperty(ref showKeyName, value); } }
		public bool ShowRequirementTag
		{
			get
			{
				// With no key, Required becomes null and the null-coalescing fallback hides the
				// tag; a key that is not required also hides it. For a required key the settings
				// decide, and missing settings show the tag.
				if (!PreferenceKey?.Required ?? true)
					return false;
				return FieldDisplaySettings?.ShowRequirementTag ?? true;
			}
		}
		public bool ShowSupervisionTag
		{
			get
			{
				// The tag is hidden when the prototype's supervision requirement is Default. A
				// null SupportedOSes makes the comparison false, so the settings decide, and
				// missing settings show the tag.
				if (PreferenceKey != null && PreferenceKey.Prototype.SupportedOSes?.SupervisionRequirement == NORSANEX.Manifests.SupportedOSes.SupervisionRequirements.Default)
					return false;
				return FieldDisplaySettings?.ShowSupervisionTag ?? true;
			}
		}
		public bool ShowBooleanDescription { get { return FieldDisplaySettings?.ShowBooleanDescription ?? true; } }
		public bool ShowFieldPlatforms
		{
			get { return showFieldPlatforms; }
			set { SetProperty(ref showFieldPlatforms, value); }
		}

		public List<NORSANEXRange> HighlightedTermMatchesTitle
		{
			get { return highlightedTermMatchesTitle; }
			set { SetProperty(ref highlightedTermMatchesTitle, value); }
		}
		public List<NORSANEXRange> HighlightedTermMatchesName
		{
			get { return highlightedTermMatchesName; }
			set { SetProperty(ref highlightedTermMatchesName, value); }
		}
		public List<NORSANEXRange> HighlightedTermMatchesDescription
		{
			get { return highlightedTermMatchesDescription; }
			set { SetProperty(ref highlightedTermMatchesDescription, value); }
		}

		public bool AreAllDetailsHidden
		{
			get
			{
				// This is true only when all four visibility flags are false.
				return new[] { ShowKeyName, ShowRequirementTag, ShowSupervisionTag, ShowFieldPlatforms }.All(show => !show);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies only on a real change under default equality. List properties therefore notify
		/// whenever a different list instance is assigned.
		/// </summary>
		private void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
			{
				return;
			}
			storage = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void PreferenceKeyChanged(PreferenceKey oldPreferenceKey)
		{
			if (oldPreferenceKey != null)
				oldPreferenceKey.RequiredChanged -= PreferenceKey_RequirementChanged;

			// The computed properties are announced explicitly because nothing else raises them
			// for a new key.
			PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(Title)));
			PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(FieldDescription)));
			PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(KeyName)));

			PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(ShowSupervisionTag)));
			PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(ShowRequirementTag)));

			// Each call builds a new list, so each assignment raises its change notification.
			HighlightedTermMatchesTitle = AllTermRanges(PreferenceKey?.Prototype.Title);
			HighlightedTermMatchesDescription = AllTermRanges(PreferenceKey?.Prototype.DescriptionLine);
			HighlightedTermMatchesName = AllTermRanges(PreferenceKey?.Prototype.Name);
			UpdateKeyNameAndPlatformsVisibility();

			// The handler is detached from the outgoing validator before it is replaced.
			if (FieldValidator != null)
				FieldValidator.PropertyChanged -= FieldValidationStatusChanged;

			PreferenceKey newPrefKey = PreferenceKey;

			if( newPrefKey != null)
			{
				newPrefKey.RequiredChanged += PreferenceKey_RequirementChanged;
				var newValidator = new FieldValidator(newPrefKey);
				newValidator.PropertyChanged += FieldValidationStatusChanged;
				FieldValidator = newValidator;
			}
			else
			{
				FieldValidator = null;
			}
		}

		private void FieldValidationStatusChanged(object sender, PropertyChangedEventArgs e)
		{
			// The validator's event is re-raised with the validator as sender and the same
			// property name, so listeners on this view model also receive the validator's property
			// names.
			PropertyChanged?.Invoke(FieldValidator, e);
		}

		private void FieldDisplaySettingsChanged(FieldDisplaySettings oldSettings)
		{
			if (FieldDisplaySettings == oldSettings)
				return;

			// Highlights are rebuilt only when the term changed, and each list is replaced only
			// when its ranges differ element by element, which avoids redundant notifications.
			if (FieldDisplaySettings?.HighlightedTerm != oldSettings?.HighlightedTerm)
			{
				if (PreferenceKey?.Prototype.Title is string titleText)
				{
					var newMatches = AllTermRanges(titleText);
					if (!newMatches.SequenceEqual(HighlightedTermMatchesTitle))
						HighlightedTermMatchesTitle = newMatches;
				}
				if (PreferenceKey?.Prototype.DescriptionLine is string descrText)
				{
					var newMatches = AllTermRanges(descrText);
					if (!newMatches.SequenceEqual(HighlightedTermMatchesDescription))
						HighlightedTermMatchesDescription = newMatches;
				}
				if (PreferenceKey?.Prototype.Name is string nameText)
				{
					var newMatches = AllTermRanges(nameText);
					if (!newMatches.SequenceEqual(HighlightedTermMatchesName))
						HighlightedTermMatchesName = newMatches;
				}
			}

			// These computed flags read the settings directly, so they are announced whenever the
			// underlying setting differs from the old settings.
			if (FieldDisplaySettings?.ShowSupervisionTag != oldSettings?.ShowSupervisionTag)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowSupervisionTag)));
			}
			if (FieldDisplaySettings?.ShowRequirementTag != oldSettings?.ShowRequirementTag)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowRequirementTag)));
			}
			if (FieldDisplaySettings?.ShowBooleanDescription != oldSettings?.ShowBooleanDescription)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowBooleanDescription)));
			}
			UpdateKeyNameAndPlatformsVisibility();
		}

		/// <summary>
		/// The key name and the platform tags depend on both the key and the display settings.
		/// </summary>
		private void UpdateKeyNameAndPlatformsVisibility()
		{
			// Missing FieldDisplaySettings show the key name. A name match forces the key name to
			// show even when it is turned off.
			ShowKeyName = (FieldDisplaySettings?.ShowFieldName ?? true) || HighlightedTermMatchesName.Count > 0;
			// Platform tags show when the tag is enabled and either the only-when-different option
			// is off or the domain's supported OSes differ from the prototype's. With no settings,
			// the domain value is null, so the tags show exactly when the prototype's
			// SupportedOSes is not null.
			ShowFieldPlatforms = (FieldDisplaySettings?.ShowPlatformTag ?? true) && ((FieldDisplaySettings?.ShowPlatformTagOnlyWhenDifferent ?? true) == false || !Equals(FieldDisplaySettings?.DomainSupportedOSes, PreferenceKey?.Prototype.SupportedOSes));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreAllDetailsHidden)));
		}

		private void PreferenceKey_RequirementChanged()
		{
			// AreAllDetailsHidden is re-announced only when settings exist and show the
			// requirement tag.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowRequirementTag)));
			if (FieldDisplaySettings?.ShowRequirementTag ?? false)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreAllDetailsHidden)));
		}
		public bool IsEvaluatingToHighlightedTerm { get { return HighlightedTermMatchesName.Count > 0 || HighlightedTermMatchesTitle.Count > 0 || HighlightedTermMatchesDescription.Count > 0; } }
		/// <summary>
		/// Collects non-overlapping occurrences of the lower-cased term left to right, each search
		/// starting at the end of the previous match. For example, the term "ab" in "Abcab" (if the
		/// term meets the minimum length) yields ranges at 0 and 3, both of length 2. It returns an
		/// empty list when the term or text is null or the term is too short.
		/// </summary>
		private List<NORSANEXRange> AllTermRanges(string fullText)
		{
			List<NORSANEXRange> ranges = new List<NORSANEXRange>();
			string term = FieldDisplaySettings?.HighlightedTerm;
			if (term == null || term.Length < GlobalConstants.MinimumTermLengthForHighlighting || fullText == null) //min length to for reasonable highlighting
				return ranges;
			string searchableText = fullText.ToLower();
			string searchableTerm = term.ToLower();
			do
			{
				// The next search starts where the last added range ends, or at 0 for the first
				// search.
				int prevMatchRangeEnd = (ranges.Count() > 0) ? (ranges.LastOrDefault().Location + ranges.LastOrDefault().Length) : 0;

				if (prevMatchRangeEnd >= searchableText.Length)
					break;

				NORSANEXRange searchRange = new NORSANEXRange { Location = prevMatchRangeEnd, Length = fullText.Length - prevMatchRangeEnd };
				int currMatchLocation = searchableText.IndexOf(searchableTerm, searchRange.Location);

				if (currMatchLocation == -1)
					break;
				ranges.Add(new NORSANEXRange { Location = currMatchLocation, Length = searchableTerm.Length });
			}
			while (true);
			ranges.Sort((NORSANEXRange LHS, NORSANEXRange RHS) =>
			{
				return LHS.Location - RHS.Location;
			});

			return ranges;
		}
	}
}
