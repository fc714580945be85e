/*
 * Rotates a PNG page image by decoding it into a bitmap and turning it clockwise. Quarter turns
 * use RotateFlip and keep every pixel. Any other angle is drawn onto a larger white canvas. Both
 * paths re-encode through Tiff.ToPng, so the result is PNG again.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// Raster image changes for the page viewer, with System.Drawing.
    /// </summary>
    public static class ImageProcessing
    {
        /// <summary>
        /// Turns a PNG clockwise by degrees and returns it as PNG. Quarter turns are exact; any
        /// other angle enlarges the image to hold the whole turned page on a white background.
        /// </summary>
        public static byte[] RotatePNG(byte[] png, int degrees)
        {
            // Brings any int, negative included, into 0..359; for example -90 gives ((-90 % 360) +
            // 360) % 360 = 270.
            int angle = ((degrees % 360) + 360) % 360;
            // Zero turns and null or empty input are returned unchanged without decoding.
            if (angle == 0 || png == null || png.Length == 0)
            {
                return png;
            }

            using (var input = new MemoryStream(png))
            using (var source = new Bitmap(input))
            {
                if (angle % 90 == 0)
                {
                    // RotateFlip changes its bitmap in place, so it works on a copy rather than
                    // the decoded source.
                    using (var turned = new Bitmap(source))
                    {
                        // After 90 and 180, the only quarter turn left is 270.
                        turned.RotateFlip(angle == 90 ? RotateFlipType.Rotate90FlipNone
                            : angle == 180 ? RotateFlipType.Rotate180FlipNone
                            : RotateFlipType.Rotate270FlipNone);
                        return Tiff.ToPng(turned);
                    }
                }

                double radians = angle * Math.PI / 180.0;
                double cos = Math.Abs(Math.Cos(radians));
                double sin = Math.Abs(Math.Sin(radians));
                // Bounding box of the turned page; 100x50 at 30 degrees gives ceil(86.6 + 25) =
                // 112 wide and ceil(50 + 43.3) = 94 high.
                int width = (int)Math.Ceiling(source.Width * cos + source.Height * sin);
                int height = (int)Math.Ceiling(source.Width * sin + source.Height * cos);

                using (var turned = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    // Keeps the source resolution so each pixel keeps its physical size.
                    turned.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(turned))
                    {
                        // White fills the corners the turned page leaves uncovered.
                        g.Clear(Color.White);
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        // The order matters: move the origin to the canvas centre, rotate about
                        // it, then draw the image centred on that origin.
                        g.TranslateTransform(width / 2f, height / 2f);
                        g.RotateTransform(angle);
                        g.DrawImage(source, -source.Width / 2f, -source.Height / 2f, source.Width, source.Height);
                    }
                    return Tiff.ToPng(turned);
                }
            }
        }
    }
}
