using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ViewKit
{
    /// <summary>
    /// An icon to show in the kit's lists. A template symbol is drawn in the foreground colour,
    /// using the icon only as a mask.
    /// </summary>
    public class UISymbol
    {
        public ImageSource Image { get; }
        public bool IsTemplate { get; }

        public UISymbol(System.Drawing.Icon icon, bool isTemplate)
        {
            if (icon != null)
            {
                Image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                Image.Freeze();
            }
            IsTemplate = isTemplate;
        }
    }
}
