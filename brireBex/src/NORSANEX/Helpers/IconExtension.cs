using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NORSANEX.Helpers
{
    public static class IconExtension
    {
        /// <summary>
        /// Copies the icon's pixels into a frozen WPF image, so the icon may be disposed after.
        /// </summary>
        public static ImageSource ConvertToImageSource(this Icon icon)
        {
            var imageSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            imageSource.Freeze();
            return imageSource;
        }
    }
}
