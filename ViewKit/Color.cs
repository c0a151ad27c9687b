using System;
using System.Windows.Media;

namespace ViewKit
{
    /// <summary>
    /// The kit's named colours, per appearance.
    /// </summary>
    public static class Color
    {
        public static SolidColorBrush ProvideColor(string colorName, VisualAppearance visualAppearance)
        {
            var color = colorName switch
            {
                "Secondary" => visualAppearance == VisualAppearance.Dark ? System.Windows.Media.Color.FromRgb(0x9A, 0x9A, 0x9A) : System.Windows.Media.Color.FromRgb(0x80, 0x80, 0x80),
                _ => throw new ArgumentException("No colour named " + colorName, nameof(colorName))
            };
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
