using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace brireBex.Helpers
{
    public partial class ItunesQueryHelper
    {
        /// <summary>
        /// The store's search address, one setting (by default the public store search).
        /// </summary>
        private static Uri SearchAddress => new Uri(Properties.Settings.Default.itunesSearchAddress);

        public static ItunesQueryHelper Shared { get; } = new ItunesQueryHelper(SearchAddress);

        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// A listed system app as it is; any other identifier shows as itself with the placeholder
        /// icon until the store's lookup names it and gives its artwork.
        /// </summary>
        public ItunesQueryHelperAppObject GetAppObjectForBundleId(string bundleId)
        {
            var systemApp = GlobalConstants.NonAppStoreSystemAppsItunes.FirstOrDefault(app => app.BundleId == bundleId);
            if (systemApp != null)
            {
                return systemApp;
            }
            var appObject = new ItunesQueryHelperAppObject(bundleId, bundleId, ItunesQueryHelperAppObject.ResultTypes.bundleId, null, null);
            _ = LookUpAsync(appObject);
            return appObject;
        }

        private async Task LookUpAsync(ItunesQueryHelperAppObject appObject)
        {
            try
            {
                var responseText = await httpClient.GetStringAsync(GetRequestURLForLookup(appObject.BundleId));
                if (GetResultsArrayFromResponseData(responseText)?.Results?.FirstOrDefault() is not SearchResult result)
                {
                    return;
                }
                // Back on the caller's thread, which owns the object.
                appObject.UpdateFromStore(result.TrackName, string.IsNullOrEmpty(result.ArtworkUrl60) ? null : new Uri(result.ArtworkUrl60));
            }
            catch
            {
                // store unreachable: the identifier stays as it is shown
            }
        }
    }
}
