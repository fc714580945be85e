using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// Writes TIFF pages into PDF with PDFsharp, one PDF page per TIFF page.
    /// </summary>
    public static class TiffPdfWriter
    {
        /// <summary>
        /// Writes a PDF of every page of tiffData to output; each PDF page has the physical size
        /// of its image (pixels divided by resolution). The output stream is left open.
        /// </summary>
        public static void TiffToPdf(byte[] tiffData, Stream output)
        {
            using (var document = new PdfDocument())
            {
                foreach (Bitmap page in Tiff.ReadPages(tiffData))
                {
                    using (page)
                    {
                        AddImagePage(document, page);
                    }
                }
                document.Save(output, false);
            }
        }

        /// <summary>
        /// Adds a page of the bitmap's physical size (pixels divided by resolution) filled by it.
        /// </summary>
        internal static void AddImagePage(PdfDocument document, Bitmap bitmap)
        {
            PdfPage pdfPage = document.AddPage();
            pdfPage.Width = XUnit.FromPoint(bitmap.Width * 72.0 / bitmap.HorizontalResolution);
            pdfPage.Height = XUnit.FromPoint(bitmap.Height * 72.0 / bitmap.VerticalResolution);
            DrawImage(pdfPage, bitmap, new XRect(0, 0, pdfPage.Width.Point, pdfPage.Height.Point));
        }

        /// <summary>
        /// Draws the bitmap at the top of the page, centred across, at its physical size shrunk to
        /// fit the page when larger, or always scaled to fit when enlarge is set.
        /// </summary>
        internal static void DrawFitted(PdfPage page, Bitmap bitmap, bool enlarge)
        {
            double pageWidth = page.Width.Point;
            double pageHeight = page.Height.Point;
            double imageWidth = bitmap.Width * 72.0 / bitmap.HorizontalResolution;
            double imageHeight = bitmap.Height * 72.0 / bitmap.VerticalResolution;
            double scale = System.Math.Min(pageWidth / imageWidth, pageHeight / imageHeight);
            if (!enlarge && scale > 1)
            {
                scale = 1;
            }
            double width = imageWidth * scale;
            DrawImage(page, bitmap, new XRect((pageWidth - width) / 2, 0, width, imageHeight * scale));
        }

        /// <summary>
        /// Draws a bitmap into rect (in points) of a PDF page.
        /// </summary>
        internal static void DrawImage(PdfPage page, Bitmap bitmap, XRect rect)
        {
            using (var stream = new MemoryStream(ToPdfImageData(bitmap)))
            using (XImage image = XImage.FromStream(stream))
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            {
                graphics.DrawImage(image, rect);
            }
        }

        /// <summary>
        /// PNG bytes PDFsharp embeds compactly: 1-bit when the bitmap is only black and white,
        /// 24-bit RGB otherwise.
        /// </summary>
        internal static byte[] ToPdfImageData(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            bool bilevel;
            int[] pixels = Tiff.ReadPixels(bitmap, out bilevel);

            if (bilevel)
            {
                using (var mono = new Bitmap(width, height, PixelFormat.Format1bppIndexed))
                {
                    ColorPalette palette = mono.Palette;
                    palette.Entries[0] = Color.Black;
                    palette.Entries[1] = Color.White;
                    mono.Palette = palette;

                    BitmapData bits = mono.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
                    try
                    {
                        var line = new byte[bits.Stride];
                        for (int y = 0; y < height; y++)
                        {
                            System.Array.Clear(line, 0, line.Length);
                            for (int x = 0; x < width; x++)
                            {
                                if ((pixels[y * width + x] & 0xFFFFFF) != 0)
                                {
                                    line[x >> 3] |= (byte)(0x80 >> (x & 7));
                                }
                            }
                            Marshal.Copy(line, 0, System.IntPtr.Add(bits.Scan0, y * bits.Stride), line.Length);
                        }
                    }
                    finally
                    {
                        mono.UnlockBits(bits);
                    }
                    return Tiff.ToPng(mono);
                }
            }

            using (var rgb = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                BitmapData bits = rgb.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                try
                {
                    var line = new byte[bits.Stride];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            int p = pixels[y * width + x];
                            line[x * 3] = (byte)p;
                            line[x * 3 + 1] = (byte)(p >> 8);
                            line[x * 3 + 2] = (byte)(p >> 16);
                        }
                        Marshal.Copy(line, 0, System.IntPtr.Add(bits.Scan0, y * bits.Stride), line.Length);
                    }
                }
                finally
                {
                    rgb.UnlockBits(bits);
                }
                return Tiff.ToPng(rgb);
            }
        }
    }
}
