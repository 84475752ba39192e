using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;

namespace TelriLia.Utilities
{
    /// <summary>
    /// Rewrites image files in place; every path ends by saving over the given file name.
    /// </summary>
    public static class ImageProcessor
    {
        public static void ConvertImage(Stream input, ImageFormat format, Int32 newWidth, Int32 newHeight, string filename)
        {
            // An image reads its stream for as long as it lives, so it is made from a copy; the input
            // is closed at once, which lets the file it came from be saved over.
            MemoryStream source = new MemoryStream();
            input.CopyTo(source);
            source.Position = 0;
            Image picture = Image.FromStream(source);
            input.Close();
            ConvertImage(picture, format, newWidth, newHeight, filename);
            picture.Dispose();
        }

        public static MemoryStream ConvertImage(Image image, ImageFormat format, Int32 newWidth, Int32 newHeight, string filename)
        {
            // A width of zero or less keeps the source width, and the same rule applies to height.
            // Aspect ratio is not preserved: 800 by 0 on a 1000x500 image gives 800x500.
            if (newWidth <= 0) newWidth = image.Width;

            if (newHeight <= 0) newHeight = image.Height;

            // The new bitmap takes a format that Graphics can draw on, whatever the source's (an
            // indexed GIF or palette PNG has none).
            Image newImage = new Bitmap(newWidth, newHeight);
            Graphics graph = Graphics.FromImage(newImage);

            graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            Rectangle rect = new Rectangle(0, 0, newWidth, newHeight);

            graph.DrawImage(image, rect);
            graph.Dispose();

            MemoryStream imageStream = new MemoryStream();
            newImage.Save(imageStream, format);
            newImage.Dispose();

            // This saves over the file name passed in, replacing the source.
            File.WriteAllBytes(filename, imageStream.ToArray());
            imageStream.Position = 0;

            return imageStream;
        }

        public static void ConvertImage(string fileName, ImageFormat format, Int32 newWidth, Int32 newHeight)
        {
            using (StreamReader sr = new StreamReader(fileName))
            {
                ConvertImage(sr.BaseStream, format, newWidth, newHeight, fileName);
            }
        }
    }
}
