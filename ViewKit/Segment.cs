using System.ComponentModel;
using System.Windows.Media;

namespace ViewKit
{
    /// <summary>
    /// One segment of a SegmentedControl: a title and an optional badge image.
    /// </summary>
    public class Segment : INotifyPropertyChanged
    {
        private string title;
        private ImageSource customImage;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get => title;
            set { title = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title))); }
        }

        public ImageSource CustomImage
        {
            get => customImage;
            set { customImage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CustomImage))); }
        }
    }
}
