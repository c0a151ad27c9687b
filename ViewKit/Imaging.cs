using System.IO;
using System.Windows.Media.Imaging;

namespace ViewKit
{
    public static class Imaging
    {
        /// <summary>
        /// Encodes the bitmap as PNG and wraps it in a one-image icon file, which System.Drawing
        /// reads as an icon of the bitmap's size.
        /// </summary>
        public static System.Drawing.Icon BitmapSourceToIcon(BitmapSource bitmapSource)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            var png = new MemoryStream();
            encoder.Save(png);

            var icon = new MemoryStream();
            var writer = new BinaryWriter(icon);
            writer.Write((short)0);     // reserved
            writer.Write((short)1);     // type: icon
            writer.Write((short)1);     // image count
            writer.Write((byte)(bitmapSource.PixelWidth >= 256 ? 0 : bitmapSource.PixelWidth));
            writer.Write((byte)(bitmapSource.PixelHeight >= 256 ? 0 : bitmapSource.PixelHeight));
            writer.Write((byte)0);      // palette size
            writer.Write((byte)0);      // reserved
            writer.Write((short)1);     // colour planes
            writer.Write((short)32);    // bits per pixel
            writer.Write((int)png.Length);
            writer.Write(6 + 16);       // offset of the image data
            writer.Write(png.ToArray());
            writer.Flush();
            icon.Position = 0;
            return new System.Drawing.Icon(icon);
        }
    }
}
