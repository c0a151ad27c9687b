using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// The state of an updating repository's checks. PropertyChanged is raised on every change,
    /// on the thread of the check.
    /// </summary>
    public class RepositoryStatus : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool isCheckingForUpdates;
        private Dictionary<string, UpdateResultsItem> lastResults = new Dictionary<string, UpdateResultsItem>();

        public RepositoryStatus()
        {
            Exceptions.CollectionChanged += (sender, e) => OnPropertyChanged(nameof(Exceptions));
        }

        public bool IsCheckingForUpdates
        {
            get => isCheckingForUpdates;
            internal set { isCheckingForUpdates = value; OnPropertyChanged(nameof(IsCheckingForUpdates)); }
        }

        /// <summary>
        /// The errors of the last check.
        /// </summary>
        public ObservableCollection<Exception> Exceptions { get; } = new ObservableCollection<Exception>();

        /// <summary>
        /// The changes the last check found, keyed by domain.
        /// </summary>
        public Dictionary<string, UpdateResultsItem> LastResults
        {
            get => lastResults;
            set { lastResults = value; OnPropertyChanged(nameof(LastResults)); }
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class GitHubRepositoryStatus : RepositoryStatus
    {
        public enum ValidationStatuses
        {
            Indeterminate,
            Invalid,
            Valid
        }

        private ValidationStatuses validationStatus = ValidationStatuses.Indeterminate;

        public GitHubRepositoryStatus()
        {
            // A check that ends undecided (a failed or timed-out download) reports the status
            // too, so that a wait for the decision ends.
            PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(IsCheckingForUpdates) && !IsCheckingForUpdates && validationStatus == ValidationStatuses.Indeterminate) OnPropertyChanged(nameof(ValidationStatus)); };
        }

        /// <summary>
        /// Whether the address and branch lead to a repository of manifests; Indeterminate until a
        /// check has decided.
        /// </summary>
        public ValidationStatuses ValidationStatus
        {
            get => validationStatus;
            internal set { validationStatus = value; OnPropertyChanged(nameof(ValidationStatus)); }
        }
    }
}
