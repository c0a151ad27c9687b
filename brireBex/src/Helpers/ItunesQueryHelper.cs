using System;
using System.Collections.Generic;
using System.Text.Json;

namespace brireBex.Helpers
{
    /// <summary>
    /// Builds the app store's search requests and reads its answers: JSON with "resultCount" and
    /// "results", each result with "trackName", "bundleId" and "artworkUrl60". Lookups by bundle
    /// identifier go to "lookup" beside the search address.
    /// </summary>
    public partial class ItunesQueryHelper
    {
        public class SearchResult
        {
            public string TrackName { get; set; }
            public string BundleID { get; set; }
            public string ArtworkUrl60 { get; set; }
        }

        public class SearchResults
        {
            public int ResultCount { get; set; }
            public List<SearchResult> Results { get; set; }
        }

        private static readonly JsonSerializerOptions responseReadingOptions = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true };
        private readonly Uri searchAddress;

        public ItunesQueryHelper(Uri searchAddress)
        {
            this.searchAddress = searchAddress;
        }

        /// <summary>
        /// Null for an empty term: there is nothing to search for.
        /// </summary>
        public Uri GetRequestURLForSearch(string term)
        {
            if (string.IsNullOrEmpty(term))
            {
                return null;
            }
            return new Uri(searchAddress, $"?term={Uri.EscapeDataString(term)}&entity=software");
        }

        private Uri GetRequestURLForLookup(string bundleId)
        {
            return new Uri(searchAddress, $"lookup?bundleId={Uri.EscapeDataString(bundleId)}");
        }

        /// <summary>
        /// Null when the response is not the store's JSON.
        /// </summary>
        public static SearchResults GetResultsArrayFromResponseData(string responseData)
        {
            try
            {
                return JsonSerializer.Deserialize<SearchResults>(responseData, responseReadingOptions);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
