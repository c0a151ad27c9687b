/*
 * Pairs an HttpWebRequest with a bundleId string so both travel together.
 */
using System.Net;

namespace brireBex
{
    public class ArtworkRequestWrapper
    {
        public HttpWebRequest request { get; set; }
        public string bundleId { get; set; }

        public ArtworkRequestWrapper() { }
    }
}
