using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace DevKit
{
    public static class Image
    {
        /// <summary>
        /// Images marked as templates, to be drawn in the foreground colour. Kept beside the images
        /// because frozen images take no attached values.
        /// </summary>
        private static readonly ConditionalWeakTable<ImageSource, object> Templates = new ConditionalWeakTable<ImageSource, object>();

        public static void SetIsTemplate(ImageSource image, bool isTemplate)
        {
            Templates.Remove(image);
            if (isTemplate)
                Templates.Add(image, null);
        }
    }
}
