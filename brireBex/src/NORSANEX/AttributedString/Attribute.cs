namespace NORSANEX.AttributedString
{
    /// <summary>
    /// Key of an attribute in an AttributedString's attribute dictionaries. The values are the ones
    /// AttributedStringWPF applies: a Brush for the colours, a FontFamily for Font and a TextStyles
    /// value for TextStyle.
    /// </summary>
    public sealed class Attribute
    {
        public enum TextStyles
        {
            Code
        }

        public static readonly Attribute ForegroundColor = new Attribute();
        public static readonly Attribute BackgroundColor = new Attribute();
        public static readonly Attribute Font = new Attribute();
        public static readonly Attribute TextStyle = new Attribute();

        private Attribute()
        {
        }
    }
}
