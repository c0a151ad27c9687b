using NORSANEX.ModernFileDialogs;
using Xunit;

namespace brireBex.Tests
{
    public class FileDialogFilterTests
    {
        // The import dialog offers plist and JSON in one entry; a second entry must stay separate.
        [Fact]
        public void FilterSplitsIntoLabelAndPatternPairs()
        {
            var fileTypes = FileDialog.ParseFilter("Plist and JSON (*.plist;*.json)|*.plist;*.json|Profiles|*.mobileconfig");

            Assert.Equal(2, fileTypes.Length);
            Assert.Equal("Plist and JSON (*.plist;*.json)", fileTypes[0].pszName);
            Assert.Equal("*.plist;*.json", fileTypes[0].pszSpec);
            Assert.Equal("Profiles", fileTypes[1].pszName);
            Assert.Equal("*.mobileconfig", fileTypes[1].pszSpec);
        }

        // The data and image choosers leave the filter unset, which must give no file types.
        [Fact]
        public void NoFilterGivesNoFileTypes()
        {
            Assert.Empty(FileDialog.ParseFilter(null));
        }
    }
}
