/*
 * Shows the progress and outcome of a manifest repository's update check in a modal window. On
 * load it picks the lined-up repository, or else the main one, as long as it is an
 * UpdatingManifestRepository. It subscribes to that repository's status and maps the status onto
 * State, UpdatedDomains, CommitLogUri and Errors, which the XAML binds to. Every status change
 * re-runs the same mapping on the dispatcher, and unloading removes the subscription. Callers open
 * it through the static helpers and afterwards read Canceled and ReloadProfileWhenClosed to learn
 * which button closed it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NORSANEX.Manifests;
using brireBex.Properties;
using ViewKit;
using Settings = brireBex.Properties.Settings;
using Window = System.Windows.Window;

namespace brireBex
{
    /// <summary>
    /// Interaction logic for ManifestUpdatesController.xaml
    /// </summary>
    public partial class ManifestUpdatesController : RoundedWindow
    {
        #region Types

        /// <summary>
        /// Selects the panel the window shows. ResetRepositoryStatus picks one from the repository
        /// status; until then the State property holds its default, ReportingNoUpdates.
        /// </summary>
        public enum States
        {
            Checking,
            ReportingNoUpdates,
            ReportingUpdates,
            ReportingErrors
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Set by the reopen-profile button just before closing, so the caller of ShowDialog can
        /// reload the profile afterwards.
        /// </summary>
        public bool ReloadProfileWhenClosed;
        /// <summary>
        /// Set only by the cancel button, after it asks the repository to stop its check.
        /// </summary>
        public bool Canceled;

        private readonly App app;
        /// <summary>
        /// The repository chosen on load. It stays null when neither app repository is updatable,
        /// and then the window never leaves its initial state.
        /// </summary>
        private UpdatingManifestRepository updatingManifestRepository;

        #endregion

        #region DependencyProperties

        public static DependencyProperty StateProperty = 
            DependencyProperty.Register("State", typeof(States), typeof(ManifestUpdatesController), new PropertyMetadata(States.ReportingNoUpdates));

        public States State
        {
            get { return (States)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// These are the items listed when reporting updates. They are replaced from the
        /// repository's last results, or supplied up front by ShowLastUpdatesDialog.
        /// </summary>
        public static DependencyProperty UpdatedDomainsProperty =
            DependencyProperty.Register("UpdatedDomains", typeof(ObservableCollection<UpdateResultsItem>), typeof(ManifestUpdatesController), new PropertyMetadata(new ObservableCollection<UpdateResultsItem>()));

        public ObservableCollection<UpdateResultsItem> UpdatedDomains
        {
            get { return (ObservableCollection<UpdateResultsItem>)GetValue(UpdatedDomainsProperty); }
            set { SetValue(UpdatedDomainsProperty, value); }
        }

        /// <summary>
        /// Link to the online repository's commit history. It is set only for
        /// GitHubManifestRepository results and cleared on every status refresh, so a stale link
        /// never stays visible.
        /// </summary>
        public static DependencyProperty CommitLogUriProperty =
            DependencyProperty.Register("CommitLogUri", typeof(Uri), typeof(ManifestUpdatesController), new PropertyMetadata(null, null, null));

        public Uri CommitLogUri
        {
            get { return (Uri) GetValue(CommitLogUriProperty); }
            set { SetValue(CommitLogUriProperty, value); }
        }

        /// <summary>
        /// One user-facing message, built by ResetErrorMessage from the first recognised exception.
        /// </summary>
        public static DependencyProperty ErrorsProperty =
            DependencyProperty.Register("Errors", typeof(string), typeof(ManifestUpdatesController), new PropertyMetadata(null, null, null));

        public string Errors
        {
            get { return (string) GetValue(ErrorsProperty); }
            set { SetValue(ErrorsProperty, value); }
        }

        /// <summary>
        /// When true, the window closes itself as soon as the repository is not checking, so it
        /// only stays open while a check is running.
        /// </summary>
        public static DependencyProperty CloseAfterUpdatesCheckProperty = DependencyProperty.Register(
            "CloseAfterUpdatesCheck", typeof(bool), typeof(ManifestUpdatesController), new PropertyMetadata(default(bool)));

        public bool CloseAfterUpdatesCheck
        {
            get { return (bool)GetValue(CloseAfterUpdatesCheckProperty); }
            set { SetValue(CloseAfterUpdatesCheckProperty, value); }
        }

        /// <summary>
        /// True when the window is opened by ShowLastUpdatesDialog. It lets the branch with no
        /// fresh results still report the UpdatedDomains the caller supplied.
        /// </summary>
        public static DependencyProperty ShowingLastResultsProperty = DependencyProperty.Register(
            "ShowingLastResults", typeof(bool), typeof(ManifestUpdatesController), new PropertyMetadata(default(bool)));

        public bool ShowingLastResults
        {
            get { return (bool)GetValue(ShowingLastResultsProperty); }
            set { SetValue(ShowingLastResultsProperty, value); }
        }

        #endregion

        #region Constructor

        public ManifestUpdatesController()
        {
            // The App instance is kept to reach its two manifest repositories and to compare them
            // in ResetErrorMessage.
            app = (App)App.Current;
            InitializeComponent();
            Loaded += ManifestUpdatesController_Loaded;
            Unloaded += ManifestUpdatesController_Unloaded;
        }

        private void ManifestUpdatesController_Loaded(object sender, RoutedEventArgs e)
        {
            // The lined-up repository takes precedence; the main one is used only when the
            // lined-up one is not updatable.
            UpdatingManifestRepository linedUpManifestsRepo = null;
            if (app.LinedUpManifestRepository is UpdatingManifestRepository linedUpManifestsUpdatableManifestRepo)
            {
                linedUpManifestsRepo = linedUpManifestsUpdatableManifestRepo;
            }
            else if (app.MainManifestRepository is UpdatingManifestRepository mainManifestsUpdatableManifestRepo)
            {
                linedUpManifestsRepo = mainManifestsUpdatableManifestRepo;
            }

            updatingManifestRepository = linedUpManifestsRepo;

            if (linedUpManifestsRepo is UpdatingManifestRepository updateRepo)
            {
                // Closing here returns before subscribing, so a close-after-check window with no
                // check running never listens for status changes.
                if (CloseAfterUpdatesCheck && !updateRepo.Status.IsCheckingForUpdates)
                {
                    Close();
                    return;
                }
                // This subscription is undone by the Unloaded handler. ResetRepositoryStatus then
                // shows the current status at once instead of waiting for the next change.
                updateRepo.Status.PropertyChanged += ManifestRepositoryStatusChanged;
                ResetRepositoryStatus();
            }
        }

        private void ResetRepositoryStatus()
        {
            // Cleared first so that only the GitHub results branch can put a link back.
            CommitLogUri = null;
            if (updatingManifestRepository is UpdatingManifestRepository updateRepo)
            {
                if (CloseAfterUpdatesCheck && !updateRepo.Status.IsCheckingForUpdates)
                {
                    Close();
                }
                else
                {
                    // The branch order sets priority: a running check wins over errors, and errors
                    // win over results. A status holding both exceptions and results therefore
                    // shows only the errors.
                    if (updateRepo.Status.IsCheckingForUpdates)
                    {
                        State = States.Checking;
                    }
                    else if (updateRepo.Status.Exceptions.Count() > 0)
                    {
                        State = States.ReportingErrors;
                        ResetErrorMessage(updateRepo.Status.Exceptions);
                    }
                    else if (updateRepo.Status.LastResults is Dictionary<string, UpdateResultsItem> updateResults && updateResults.Count() > 0)
                    {
                        // Last results count only when they are a non-empty dictionary; its values
                        // become the listed domains.
                        UpdatedDomains = new ObservableCollection<UpdateResultsItem>(updateResults.Values);
                        State = States.ReportingUpdates;
                        if (updateRepo is GitHubManifestRepository gitHubRepo)
                        {
                            CommitLogUri = gitHubRepo.CommitLogUri;
                            // The shown-updates timestamp is recorded and saved only for GitHub
                            // repositories, together with the commit log link.
                            Settings.Default.lastShownOnlineManifestsUpdates = DateTime.Now;
                            Settings.Default.Save();
                        }
                    }
                    else
                    {
                        // There are no fresh results here. A window opened to show last results
                        // keeps the list its caller passed and still records when it was shown;
                        // otherwise the window reports no updates.
                        if (ShowingLastResults)
                        {
                            State = States.ReportingUpdates;
                            Settings.Default.lastShownOnlineManifestsUpdates = DateTime.Now;
                            Settings.Default.Save();
                        }
                        else
                        {
                            State = States.ReportingNoUpdates;
                        }
                    }
                }
            }
        } 

        private void ResetErrorMessage(ObservableCollection<Exception> exceptions)
        {
            // This suffix is appended to every message. It is non-empty only when some exception
            // is a RepositoryInvalidatingException. Its wording says bundled manifests "will be
            // used" when the failing repository is the lined-up one, and "are used" otherwise.
            string fallbackMessage;
            if (exceptions.OfType<RepositoryInvalidatingException>().Count() > 0)
            {
                if (app.LinedUpManifestRepository == updatingManifestRepository)
                {
                    fallbackMessage = " Bundled manifests will be used instead.";
                }
                else
                {
                    fallbackMessage = " Bundled manifests are used instead.";
                }
            } 
            else
            {
                fallbackMessage = "";
            }

            // The first exception of a recognised type sets Errors and returns, while unrecognised
            // types are skipped by continue. For example, a list of an IOException followed by a
            // RepositoryGitHubTimedOut yields the timeout message.
            foreach (Exception exception in exceptions)
            {
                if (exception is RepositoryNoStandardizedManifestsException)
                {
                    // The repository address appears in the message only for a
                    // GitHubManifestRepository whose address is not null.
                    if (updatingManifestRepository is GitHubManifestRepository gitHubRepo && gitHubRepo.RepositoryAddress?.AbsoluteUri is string repoAddress)
                    {
                        Errors = $"Failed to load preference manifests at {repoAddress}.{fallbackMessage}";
                    } else
                    {
                        Errors = $"Failed to load preference manifests from repository.{fallbackMessage}";
                    }
                }
                else if (exception is RepositoryNoGeneralConfigurationManifestException)
                {
                    Errors = $"The local preference manifest repository is invalid because no general configuration (root level) manifest could be found or loaded.{fallbackMessage}";
                }
                else if (exception is RepositoryOriginalFolderDoesNotExistException)
                {
                    Errors = $"The local preference manifests folder does not exist.{fallbackMessage}";
                }
                else if (exception is RepositoryOriginalFolderEmptyException)
                {
                    Errors = $"The local preference manifests folder is empty.{fallbackMessage}";
                }
                else if (exception is RepositoryAddressUriNullException || exception is RepositoryAddressIsInvalidException)
                {
                    Errors = $"Preference manifests cannot be downloaded from the online repository because it has an invalid address.{fallbackMessage}";
                } 
                else if (exception is RepositoryBranchNameIsInvalidException)
                {
                    Errors = $"Preference manifests cannot be downloaded from the online repository because it has an invalid branch name.{fallbackMessage}";
                }
                else if (exception is RepositoryNoGitHubIndexUriException)
                {
                    Errors = $"Preference manifests cannot be downloaded from the online repository because a download link could not be generated.{fallbackMessage}";
                }
                else if (exception is RepositoryGitHubCouldNotFindException)
                {
                    // Both the address and the branch must be present for the detailed message;
                    // otherwise the generic not-found text is used.
                    if (updatingManifestRepository is GitHubManifestRepository gitHubRepository && gitHubRepository.RepositoryAddress?.AbsoluteUri is string repoAddress && gitHubRepository.Branch is string branch)
                    {
                        Errors = $"The preference manifests repository could not be found using address {repoAddress} and branch name {branch}.{fallbackMessage}";
                    }
                    else
                    {
                        Errors = $"The preference manifests repository could not be found.{fallbackMessage}";
                    }
                }
                else if (exception is RepositoryGitHubTimedOut)
                {
                    Errors = $"Preference manifests cannot be downloaded from the online repository because the request has timed out.{fallbackMessage}";
                }
                else if (exception is RepositoryGitHubRequestFailedException)
                {
                    Errors = $"Preference manifests cannot be downloaded from the online repository because the request has failed.{fallbackMessage}";
                }
                else
                {
                    continue;
                }

                return;
            }


            // Reached when the list is empty or holds no recognised exception type.
            Errors = $"Failed to load preference manifests from the repository because of an unknown reason.{fallbackMessage}";
        }

        private void ManifestUpdatesController_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the handler added on load, so the repository's status event no longer
            // references this closed window.
            if (updatingManifestRepository != null) updatingManifestRepository.Status.PropertyChanged -= ManifestRepositoryStatusChanged;
        }

        #endregion

        #region DispatchQueue

        public void ManifestRepositoryStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // Queues the refresh on this window's dispatcher, so dependency properties are set on
            // the UI thread whichever thread raised the change. The property name is ignored, and
            // every change triggers a full refresh.
            Dispatcher.InvokeAsync(() => ResetRepositoryStatus());
        }

        #endregion

        #region Actions

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a repository, only the flag is set and the window closes.
            updatingManifestRepository?.CancelCheckForUpdates();
            Canceled = true;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void ReopenProfileButton_Click(object sender, RoutedEventArgs e)
        {

            ReloadProfileWhenClosed = true;
            Close();
        }
        private void ViewCommitLog_Click(object sender, RoutedEventArgs e)
        {
            if (CommitLogUri is Uri commitLogUri)
            {
                // Shell execution hands the URI to the system's registered handler instead of
                // treating it as an executable path.
                Process.Start(new ProcessStartInfo { FileName = commitLogUri.AbsoluteUri, UseShellExecute = true });
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns null when owner is null, because the type pattern fails on null. Otherwise it
        /// blocks until the dialog closes and returns it, so the caller can read Canceled and
        /// ReloadProfileWhenClosed.
        /// </summary>
        public static ManifestUpdatesController ShowDialog(Window owner, bool closeAfterUpdatesCheck = false)
        {
            if (owner is Window ownerWindow)
            {
                var updatesController = new ManifestUpdatesController
                {
                    Owner = ownerWindow
                };
                // Centres the dialog on the owner using its designed Height. For example, an owner
                // at Top 100 with Height 600 and a 300-high dialog gives Top 100 + (600 − 300) / 2
                // = 250.
                updatesController.Top = ownerWindow.Top + (ownerWindow.Height - updatesController.Height) / 2;
                updatesController.Left = ownerWindow.Left + (ownerWindow.Width - updatesController.Width) / 2;
                // Set before ShowDialog so that the Loaded handler already sees it.
                updatesController.CloseAfterUpdatesCheck = closeAfterUpdatesCheck;
                updatesController.ShowDialog();
                return updatesController;
            }

            return null;
        }

        public static void ShowLastUpdatesDialog(Window owner, List<UpdateResultsItem> lastUpdates)
        {
            if (owner is Window ownerWindow)
            {
                // UpdatedDomains and ShowingLastResults are set before showing, so the refresh on
                // load can report these items even when the repository has no new results.
                var updatesController = new ManifestUpdatesController
                {
                    Owner = ownerWindow,
                    ShowingLastResults = true,
                    UpdatedDomains = new ObservableCollection<UpdateResultsItem>(lastUpdates)
                };
                updatesController.Top = ownerWindow.Top + (ownerWindow.Height - updatesController.Height) / 2;
                updatesController.Left = ownerWindow.Left + (ownerWindow.Width - updatesController.Width) / 2;
                updatesController.ShowDialog();
            }
        }

        #endregion
    }
}
