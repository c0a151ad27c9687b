/*
 * Turns each run of an AttributedString into a WPF Run inside a single Span, copying the
 * foreground and background brushes and the font family from the run's attributes. An attribute
 * whose value is not of the expected type is ignored, so that run keeps WPF's defaults.
 */
using System.Windows.Documents;
using System.Windows.Media;

namespace NORSANEX.AttributedString
{
    /// <summary>
    /// Conversion of an AttributedString to WPF inlines, kept apart so the string itself needs no
    /// WPF.
    /// </summary>
    public static class AttributedStringWPF
    {
        /// <summary>
        /// One instance is shared by every code-styled run.
        /// </summary>
        private static readonly FontFamily codeFontFamily = new FontFamily("Consolas");

        /// <summary>
        /// One Run per uniform stretch, inside a Span.
        /// </summary>
        public static Span Inlines(AttributedString attributedString)
        {
            var span = new Span();
            // Runs are added in the order given, one Run each, and are never merged.
            foreach (var (text, attributes) in attributedString.Runs)
            {
                var run = new Run(text);
                if (attributes.TryGetValue(Attribute.ForegroundColor, out var foreground) && foreground is Brush foregroundBrush)
                {
                    run.Foreground = foregroundBrush;
                }
                if (attributes.TryGetValue(Attribute.BackgroundColor, out var background) && background is Brush backgroundBrush)
                {
                    run.Background = backgroundBrush;
                }
                // The code font is applied before the Font attribute, so an explicit Font wins
                // when a run has both.
                if (attributes.TryGetValue(Attribute.TextStyle, out var textStyle) && textStyle is Attribute.TextStyles.Code)
                {
                    run.FontFamily = codeFontFamily;
                }
                if (attributes.TryGetValue(Attribute.Font, out var font) && font is FontFamily fontFamily)
                {
                    run.FontFamily = fontFamily;
                }
                span.Inlines.Add(run);
            }
            return span;
        }
    }
}
