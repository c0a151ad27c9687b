/*
 * Represents one row of the app selector, holding a name, a bundle id, a kind and artwork. It is a
 * Freezable, so parsed web results can be frozen and later cloned into writable copies whose
 * Artwork can still be set. The constructor picks the starting artwork by kind: the shared
 * placeholder for a raw bundle id, a bundled image named after the bundle id for a system app, and
 * none for a store app.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace brireBex
{
    public class AppStoreQueryResult : Freezable
    {
        /// <summary>
        /// Artwork is a dependency property, so a bound row updates when downloaded artwork is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ArtworkProperty = DependencyProperty.Register("Artwork", typeof(BitmapImage), typeof(AppStoreQueryResult), new PropertyMetadata(null));
        static BitmapImage placeholderArtwork = null;
        /// <summary>
        /// Loaded on first access and then shared by every raw bundle id entry.
        /// </summary>
        public static BitmapImage PlaceholderArtwork
        {
            get {
                if (placeholderArtwork == null) {
                    placeholderArtwork = Utilities.LoadBundleImage("iconPlaceholder.png");
                }
                return placeholderArtwork;
            }
        }
        public string ArtworkURL { get; set; }
        public string AppName { get; set; }

        public enum ResultTypes
        {
            bundleId,
            storeApp,
            systemApp
        }
        public ResultTypes ResultType { get; set; }
        public string BundleId { get; set; }
        public BitmapImage Artwork
        {
            get => (BitmapImage)GetValue(ArtworkProperty);
            set => SetValue(ArtworkProperty, value);
        }

        /// <summary>
        /// Cloning creates the copy here through the public constructor, which passes in AppName,
        /// ResultType and BundleId because they are plain properties; Artwork and ArtworkURL are
        /// copied after the constructor has set its default artwork.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            var clonedResult = new AppStoreQueryResult(AppName, ResultType, BundleId);
            clonedResult.Artwork = Artwork;
            clonedResult.ArtworkURL = this.ArtworkURL;
            return clonedResult;
        }

        AppStoreQueryResult()
        {
        }

        public AppStoreQueryResult(string appName, ResultTypes resultType, string bundleId)
        {
            AppName = appName;
            ResultType = resultType;
            BundleId = bundleId;

            switch (ResultType)
            {
                case ResultTypes.bundleId:
                    Artwork = PlaceholderArtwork;
                    break;
                case ResultTypes.systemApp:
                    // For example, bundle id com.x.app loads com.x.app.png; store apps fall
                    // through with no artwork.
                    Artwork = Utilities.LoadBundleImage($"{BundleId}.png");
                    break;
            }
        }
    }
}
