using brireBex.Signing_and_Encryption;
using Xunit;

namespace brireBex.Tests
{
    public class HashHelperTests
    {
        // The local manifest repository's cache folder is named by this hash of its path.
        [Fact]
        public void StringToSha1GivesLowercaseHexOfUtf8Bytes()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", HashHelper.StringToSha1("abc"));
            Assert.Equal("da39a3ee5e6b4b0d3255bfef95601890afd80709", HashHelper.StringToSha1(""));
            Assert.Equal(40, HashHelper.StringToSha1("C:\\Users\\ä\\Manifests").Length);
        }
    }
}
