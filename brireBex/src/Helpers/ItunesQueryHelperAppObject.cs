using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace brireBex.Helpers
{
    /// <summary>
    /// An app as the app selector field shows it: an app store query result whose icon is its
    /// Artwork. System apps and bare identifiers get their bundled icon from the base class;
    /// store apps load theirs from the artwork address.
    /// </summary>
    public class ItunesQueryHelperAppObject : AppStoreQueryResult, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public BitmapImage IconImage
        {
            get => Artwork;
            set => Artwork = value;
        }

        public ItunesQueryHelperAppObject(string bundleId, string appName, ResultTypes resultType, Uri iconUri, BitmapImage iconImage) : base(appName, resultType, bundleId)
        {
            if (iconImage != null)
            {
                IconImage = iconImage;
            }
            else if (iconUri != null && !iconUri.IsFile)
            {
                IconImage = new BitmapImage(iconUri);
            }
        }

        internal void UpdateFromStore(string appName, Uri artworkUri)
        {
            ResultType = ResultTypes.storeApp;
            AppName = appName;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AppName)));
            if (artworkUri != null)
            {
                IconImage = new BitmapImage(artworkUri);
            }
        }
    }
}
