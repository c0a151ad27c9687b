/*
 * Checks how store search addresses are built from a typed term and how the JSON search response
 * is read into a result count and per-app name, bundle ID and artwork address.
 */
using System;
using brireBex.Helpers;
using Xunit;

namespace brireBex.Tests
{
    public class ItunesQueryHelperTests
    {
        // The app selector searches the store as the user types.
        [Fact]
        public void SearchAddressCarriesTheTermEscaped()
        {
            var helper = new ItunesQueryHelper(new Uri("http://127.0.0.1:8765/itunes/search"));
            // The term is percent-encoded as UTF-8, so ü becomes %C3%BC, a space becomes %20 and &
            // becomes %26, and entity=software is added after it.
            Assert.Equal("http://127.0.0.1:8765/itunes/search?term=Gr%C3%BCne%20%C3%84pfel%20%26%20Birnen&entity=software", helper.GetRequestURLForSearch("Grüne Äpfel & Birnen").AbsoluteUri);
            // An empty term gives no address at all, so there is nothing to request.
            Assert.Null(helper.GetRequestURLForSearch(""));
        }

        [Fact]
        public void SearchResponsesAreRead()
        {
            var results = ItunesQueryHelper.GetResultsArrayFromResponseData(
                "{\"resultCount\":2,\"results\":[" +
                "{\"kind\":\"software\",\"trackName\":\"Notebook Pro\",\"bundleId\":\"com.example.notebookpro\",\"artworkUrl60\":\"http://127.0.0.1:8765/itunes/artwork/a.png\"}," +
                "{\"kind\":\"software\",\"trackName\":\"Notebook Lite\",\"bundleId\":\"com.example.notebooklite\",\"artworkUrl60\":\"http://127.0.0.1:8765/itunes/artwork/b.png\"}]}");
            // The count comes from resultCount, and the results keep the order of the JSON array.
            Assert.Equal(2, results.ResultCount);
            Assert.Equal("Notebook Lite", results.Results[1].TrackName);
            Assert.Equal("com.example.notebooklite", results.Results[1].BundleID);
            Assert.Equal("http://127.0.0.1:8765/itunes/artwork/b.png", results.Results[1].ArtworkUrl60);

            var none = ItunesQueryHelper.GetResultsArrayFromResponseData("{\"resultCount\":0,\"results\":[]}");
            Assert.Equal(0, none.ResultCount);
            Assert.Empty(none.Results);

            // A body that is not JSON gives null instead of throwing.
            Assert.Null(ItunesQueryHelper.GetResultsArrayFromResponseData("<html>Service Unavailable</html>"));
        }
    }
}
