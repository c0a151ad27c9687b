/*
 * Lets the user pick an app by typing in a search box, and returns the chosen entry through
 * chosenBundle once the dialog result is true. Each text change rebuilds FoundAppsList from
 * matching built-in system apps plus the typed text as a raw bundle id entry, then starts a
 * debounced web query. The web results are merged into that same list, and their artwork is
 * fetched in the background. currentQueryCancellationTokenSource ties these steps together: each
 * new search, cancel or clear cancels it, and artwork downloads start only while it is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace brireBex
{
    /// <summary>
    /// Interaction logic for AppSelectorWindowController.xaml
    /// </summary>
    public partial class AppSelectorWindowController : ViewKit.RoundedWindow
    {
        /// <summary>
        /// Backing store for the list the view binds to; each text change assigns a fresh list, and
        /// later web results and artwork are added to that same instance.
        /// </summary>
        public static DependencyProperty FoundAppsListProperty = DependencyProperty.Register("FoundAppsList", typeof(BindingList<AppStoreQueryResult>), typeof(AppSelectorWindowController), new UIPropertyMetadata(new BindingList<AppStoreQueryResult>()));
        /// <summary>
        /// One client is reused for both search queries and artwork downloads.
        /// </summary>
        private HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Source for the search in flight; a newer search or StopAndClearSearch cancels and
        /// replaces it, and ArtworkDownload takes its token from here.
        /// </summary>
        private CancellationTokenSource currentQueryCancellationTokenSource;
        public BindingList<AppStoreQueryResult> FoundAppsList
        {
            get => (BindingList<AppStoreQueryResult>)GetValue(FoundAppsListProperty);
            set => SetValue(FoundAppsListProperty, value);
        }
        /// <summary>
        /// Set only when Choose succeeds, so the caller should read it only after a true dialog
        /// result.
        /// </summary>
        public AppStoreQueryResult chosenBundle;
        public BitmapImage ChosenIconImage;
        
        public AppSelectorWindowController()
        {
            InitializeComponent();
            // Neither indicator is shown until a search starts or fails.
            _ProgressIndicator.Visibility = Visibility.Collapsed;
            _ConnectionNotice.Visibility = Visibility.Collapsed;
        }
        
        void ChooseButtonClicked(object sender, RoutedEventArgs e)
        {
            // Without a selection the dialog stays open; setting DialogResult on a modally shown
            // window closes it.
            if (!(_FoundAppsTableView.SelectedItem is AppStoreQueryResult foundApp)) { return; }
            chosenBundle = foundApp;
            DialogResult = true;
        }
        
        void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // Cancels the pending query and its artwork downloads and empties the list before the
            // dialog closes.
            StopAndClearSearch();
            DialogResult = false;
        }
        
        private async void ControlTextDidChange(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox searchField)) { return; }
            _ConnectionNotice.Visibility = Visibility.Collapsed;
            // Empty text clears the results and cancels any search instead of sending a query.
            if (!String.IsNullOrEmpty(searchField.Text))
            {
                // Local system-app matches appear at once, before the web search answers.
                FoundAppsList = QuerySystemApps(searchField.Text);
                // The comparison ignores case, so typing com.example.app when a system entry has
                // bundle id Com.Example.App adds no raw entry; otherwise the typed text itself is
                // offered first as a selectable bundle id.
                if (FoundAppsList.Where(item => item.BundleId.ToLower() == searchField.Text.ToLower()).ToList().Count == 0)
                {
                    FoundAppsList.Insert(0, SearchStringAsFoundApp(searchField.Text));
                }

                // Awaiting here lets the debounce and the request run without blocking the UI
                // thread.
                await SearchAsync(searchField.Text);
                return;
            }
            StopAndClearSearch();
        }

        /// <summary>
        /// Debounces and runs one web query, then hands the parsed results to
        /// CulminateSearchRequest to merge into FoundAppsList.
        /// </summary>
        private async Task SearchAsync(string searchString)
        {
            var requestUri = Helpers.ItunesQueryHelper.Shared.GetRequestURLForSearch(searchString);
            // When the helper gives no URL, no query is sent and the field is cleared, which also
            // makes later ArtworkDownload calls return at once.
            if (requestUri == null)
            {
                currentQueryCancellationTokenSource = null;
                return;
            }

            // Cancelling the previous source aborts its delay or its request, so only the latest
            // text reaches the server.
            currentQueryCancellationTokenSource?.Cancel();
            currentQueryCancellationTokenSource = null;
            
            var newCancellationTokenSource = new CancellationTokenSource();
            currentQueryCancellationTokenSource = newCancellationTokenSource;
            
            _ProgressIndicator.Visibility = Visibility.Visible;
            
            try {
                // Debounce: if another keystroke arrives within 750 ms, this delay is cancelled
                // and the search ends in the TaskCanceledException branch. Typing a, b and c 200
                // ms apart sends only the query for abc.
                await Task.Delay(750, newCancellationTokenSource.Token);
                
                var getRequest = new HttpRequestMessage(HttpMethod.Get, requestUri);
                using var response = await httpClient.SendAsync(getRequest, newCancellationTokenSource.Token);
                            
                // A non-success status throws and is reported through the connection notice below.
                response.EnsureSuccessStatusCode();
                
                var responseText = await response.Content.ReadAsStringAsync();
                var results = GenerateFoundAppsArrayFromResponse(responseText);

                // Without ConfigureAwait(false), execution resumes on the UI context here, so the
                // merge can change the bound list.
                CulminateSearchRequest(results);
            }
            catch (TaskCanceledException) {
                // A cancellation means a newer search or a clear took over, so this search leaves
                // the progress indicator for that one to manage.
                return;
            } 
            catch {
                // Any other exception shows the connection notice, and the local entries stay in
                // the list.
                _ConnectionNotice.Visibility = Visibility.Visible;
            }
            
            _ProgressIndicator.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Resets the dialog to its empty state: cancels the search in flight, empties the bound
        /// list in place and hides both indicators.
        /// </summary>
        void StopAndClearSearch() {
            currentQueryCancellationTokenSource?.Cancel();
            currentQueryCancellationTokenSource = null;
            FoundAppsList.Clear();
            _ProgressIndicator.Visibility = Visibility.Collapsed;
            _ConnectionNotice.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Merges web results into the list of local entries. Example: the list holds system app
        /// com.x.mail and raw entry com.y.app, and the web returns com.x.mail and com.y.app. The
        /// web com.x.mail is dropped as a duplicate of the system entry, the raw com.y.app entry is
        /// removed, and the web com.y.app is added first among the new results.
        /// </summary>
        void CulminateSearchRequest(List<AppStoreQueryResult> foundApps) {
            // Null means the response had no results, so the local entries stay unchanged.
            if (foundApps == null) { return; }
            
            var newResults = foundApps.ToList();
            // Bundle ids are lower-cased on both sides for every comparison in this merge.
            var foundSystemAppBundleIds = FoundAppsList
                                            .Where(foundApp => foundApp.ResultType == AppStoreQueryResult.ResultTypes.systemApp)
                                            .ToList()
                                            .ConvertAll(foundApp => foundApp.BundleId.ToLower());
            var avoidedWebFoundApps = foundApps
                                        .Where(webFoundApp => foundSystemAppBundleIds.Contains(webFoundApp.BundleId.ToLower()));
            foreach (var foundSystemApp in avoidedWebFoundApps)
            {
                newResults.Remove(foundSystemApp);
            }
            
            var boundFoundApps = FoundAppsList;
            if (boundFoundApps == null) { return; }
            
            // This is the raw entry built from the typed text, if ControlTextDidChange inserted
            // one.
            var bundleIDResult = boundFoundApps.FirstOrDefault(foundApp => foundApp.ResultType == AppStoreQueryResult.ResultTypes.bundleId);
            if (bundleIDResult != null) {
                var duplicateAppFound = newResults.FirstOrDefault(
                    foundApp => foundApp.BundleId.ToLower() == bundleIDResult.BundleId.ToLower()
                );
                if (duplicateAppFound != null) {
                    FoundAppsList.Remove(bundleIDResult);
                    newResults.Remove(duplicateAppFound);
                    newResults.Insert(0, duplicateAppFound);
                }
            }

            foreach (var result in newResults) {
                // Web results are frozen, so an unfrozen clone is added instead, and its Artwork
                // can still be set when the download finishes.
                var clonedResult = result.Clone() as AppStoreQueryResult;
                if (clonedResult == null) { continue; }
                boundFoundApps.Add(clonedResult);
                if ((clonedResult.Artwork == null) && !String.IsNullOrEmpty(clonedResult.ArtworkURL))
                {
                    var artworkURI = new Uri(clonedResult.ArtworkURL);
                    if (artworkURI == null) { continue; }
                    // Not awaited: the downloads run concurrently and apply their images as each
                    // one completes.
                    ArtworkDownload(artworkURI, clonedResult.BundleId);
                }
            }
        }
        
        /// <summary>
        /// Fetches one icon using the current search's token, so a newer search or a clear cancels
        /// it.
        /// </summary>
        private async Task ArtworkDownload(Uri artworkUri, string bundleID) {
            var token = currentQueryCancellationTokenSource?.Token;
            // With no search in flight, the list was cleared, so nothing is downloaded.
            if (token == null) { return; }
            
            try
            {
                var getRequest = new HttpRequestMessage(HttpMethod.Get, artworkUri);
                // ResponseHeadersRead returns as soon as the headers arrive; the next await reads
                // the body.
                using var response = await httpClient.SendAsync(getRequest, HttpCompletionOption.ResponseHeadersRead, token.Value);
                            
                response.EnsureSuccessStatusCode();
                
                var responseBytes = await response.Content.ReadAsByteArrayAsync();

                // The image is applied through the dispatcher, so the access check in
                // UpdateBundleArtwork passes.
                await Dispatcher.BeginInvoke(
                    new Action(() => {
                        UpdateBundleArtwork(bundleID, responseBytes);
                    })
                    );
            }
            catch {
                // artwork error should be ignored
            }
        }
        
        void UpdateBundleArtwork(string bundleId, byte[] artworkData) {
            // The bound list and its entries belong to the UI thread, so calls from any other
            // thread are ignored.
            if (!Dispatcher.CheckAccess()) { return; }
            // Matching is case-sensitive here, and every matching entry gets its own decoded
            // image.
            var matchingFoundAppObjs = FoundAppsList.Where(foundApp => foundApp.BundleId == bundleId).ToList();
            foreach (var appObj in matchingFoundAppObjs) {
                appObj.Artwork = Utilities.BitmapImageFromByteArray(artworkData);
            }
        }
        
        /// <summary>
        /// Wraps the typed text as a bundle id entry, using it for both the name and the bundle id;
        /// the constructor gives it the placeholder artwork.
        /// </summary>
        AppStoreQueryResult SearchStringAsFoundApp(string searchString) {
            return new AppStoreQueryResult(searchString, AppStoreQueryResult.ResultTypes.bundleId, searchString);
        }
        
        /// <summary>
        /// Case-insensitive substring search over the built-in list, first by bundle id and then by
        /// name. Union lists an app matched by both only once, in its bundle-id position.
        /// </summary>
        BindingList<AppStoreQueryResult> QuerySystemApps(string searchString) {
            var appsByBundleId = GlobalConstants.NonAppStoreSystemApps
                .Where(item => item.BundleId.ToLower().Contains(searchString.ToLower()))
                .ToList();
            var appsByName = GlobalConstants.NonAppStoreSystemApps
                .Where(item => item.AppName.ToLower().Contains(searchString.ToLower()))
                .ToList();
            return new BindingList<AppStoreQueryResult>(
                appsByBundleId.Union(appsByName).ToList()
                );
        }

        /// <summary>
        /// Double-click acts as Choose; the null arguments do no harm because ChooseButtonClicked
        /// does not read them.
        /// </summary>
        void FoundAppsTableViewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ChooseButtonClicked(sender, null);
        }
        
        /// <summary>
        /// Parses the response into frozen store-app entries whose artwork URL is the ArtworkUrl60
        /// value. It returns null when parsing gives nothing or ResultCount is below 1, and
        /// CulminateSearchRequest treats that as no results.
        /// </summary>
        List<AppStoreQueryResult> GenerateFoundAppsArrayFromResponse(string responseString) {
            var returnedObject = new List<AppStoreQueryResult>();
            var responseResults = Helpers.ItunesQueryHelper.GetResultsArrayFromResponseData(responseString);
            if ((responseResults == null) || (responseResults.ResultCount < 1)) { return null; }
            foreach (var result in responseResults.Results) {
                var genAppResult = new AppStoreQueryResult(result.TrackName, AppStoreQueryResult.ResultTypes.storeApp, result.BundleID) {
                    ArtworkURL = result.ArtworkUrl60
                };
                genAppResult.Freeze();
                returnedObject.Add(genAppResult);
            }
            return returnedObject;
        }
    }
}
