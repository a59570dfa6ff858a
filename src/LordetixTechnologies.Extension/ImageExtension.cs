using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace LordetixTechnologies.Extension
{
    public static class ImageExtension
    {
        /// <summary>
        /// Draws the text at the point on a white image of the given size, in the font family,
        /// style and pixel size and the colour given, and returns the image as PNG.
        /// </summary>
        public static MemoryStream CreateImageText(this string text, int width, int height, FontFamily fontFamily, Color color,
            FontStyle fontStyle = FontStyle.Regular, PointF point = default, float size = 1000f, StringFormat format = null)
        {
            using var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(fontFamily, size, fontStyle, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(color))
            {
                graphics.Clear(Color.White);
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                graphics.DrawString(text, font, brush, point, format);
            }
            var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// The PNG bytes as a data URI, or null when there are none.
        /// </summary>
        public static string ConvertToImageBase64(this byte[] image) =>
            image is null ? null : "data:image/png;base64," + Convert.ToBase64String(image);
    }
}
