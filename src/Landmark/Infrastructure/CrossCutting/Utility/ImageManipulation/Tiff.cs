using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using LibTiff = BitMiracle.LibTiff.Classic.Tiff;

namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// TIFF work for the site: message pages shown in place of a document image, and the size,
    /// resolution and page count of uploaded images. Reading and writing TIFF is done with
    /// BitMiracle LibTiff.NET, drawing with System.Drawing.
    /// </summary>
    public static class Tiff
    {
        /// <summary>
        /// Resolution of the message pages; they are letter size (8.5 x 11 inches).
        /// </summary>
        private const int MessageDpi = 200;

        /// <summary>
        /// A one-page bilevel TIFF (CCITT G4) of a letter page showing message, and below it the
        /// date and time it was made when includeDate is true.
        /// </summary>
        public static byte[] CreateCustomMsgTiff(string message, bool includeDate = true)
        {
            using (Bitmap page = DrawMessagePage(message, includeDate))
            {
                return WriteTiff(page);
            }
        }

        /// <summary>
        /// The same page as CreateCustomMsgTiff, as PNG (for the image viewer).
        /// </summary>
        public static byte[] CreateCustomMsgPNG(string message, bool includeDate = true)
        {
            using (Bitmap page = DrawMessagePage(message, includeDate))
            {
                return ToPng(page);
            }
        }

        /// <summary>
        /// Horizontal resolution in dots per inch of a TIFF (its first page) or of another image
        /// format System.Drawing reads. A TIFF without a resolution counts as 72 dpi.
        /// </summary>
        public static double GetDPI(byte[] data)
        {
            double dpiX;
            double dpiY;
            int width;
            int height;
            ReadGeometry(data, out width, out height, out dpiX, out dpiY);
            return dpiX;
        }

        /// <summary>
        /// Size in inches of a TIFF's first page (or of another image), from its pixel size and
        /// resolution.
        /// </summary>
        public static System.Windows.Size GetSize(byte[] data)
        {
            double dpiX;
            double dpiY;
            int width;
            int height;
            ReadGeometry(data, out width, out height, out dpiX, out dpiY);
            return new System.Windows.Size(width / dpiX, height / dpiY);
        }

        /// <summary>
        /// Number of pages of the TIFF file at path.
        /// </summary>
        public static int PageCount(string path)
        {
            return PageCount(File.ReadAllBytes(path));
        }

        internal static int PageCount(byte[] data)
        {
            using (LibTiff tif = OpenRead(data))
            {
                return tif.NumberOfDirectories();
            }
        }

        internal static bool IsTiff(byte[] data)
        {
            return data != null && data.Length > 4
                && ((data[0] == 'I' && data[1] == 'I' && data[2] == 42 && data[3] == 0)
                    || (data[0] == 'M' && data[1] == 'M' && data[2] == 0 && data[3] == 42));
        }

        /// <summary>
        /// Opens TIFF bytes for reading; throws when they are not a TIFF.
        /// </summary>
        internal static LibTiff OpenRead(byte[] data)
        {
            if (!IsTiff(data))
            {
                throw new ArgumentException("The data is not a TIFF image.");
            }
            LibTiff tif = LibTiff.ClientOpen("image.tif", "r", new MemoryStream(data, false), new TiffStream());
            if (tif == null)
            {
                throw new ArgumentException("The TIFF image cannot be read.");
            }
            return tif;
        }

        /// <summary>
        /// Decodes every page of a TIFF, or the one image of another format, into 32-bit
        /// bitmaps that carry the page resolution.
        /// </summary>
        internal static System.Collections.Generic.List<Bitmap> ReadPages(byte[] data)
        {
            var pages = new System.Collections.Generic.List<Bitmap>();
            if (!IsTiff(data))
            {
                using (var stream = new MemoryStream(data))
                using (Image image = Image.FromStream(stream))
                {
                    var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                    bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        g.DrawImage(image, 0, 0, image.Width, image.Height);
                    }
                    pages.Add(bitmap);
                }
                return pages;
            }

            using (LibTiff tif = OpenRead(data))
            {
                short count = tif.NumberOfDirectories();
                for (short i = 0; i < count; i++)
                {
                    tif.SetDirectory(i);
                    pages.Add(ReadPage(tif));
                }
            }
            return pages;
        }

        /// <summary>
        /// Decodes the current page of an open TIFF.
        /// </summary>
        internal static Bitmap ReadPage(LibTiff tif)
        {
            int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            int height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            double dpiX;
            double dpiY;
            ReadResolution(tif, out dpiX, out dpiY);

            var raster = new int[width * height];
            if (!tif.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT))
            {
                throw new InvalidOperationException("The TIFF page cannot be decoded.");
            }

            // LibTiff packs pixels as ABGR; a 32bpp ARGB bitmap wants ARGB.
            for (int i = 0; i < raster.Length; i++)
            {
                int p = raster[i];
                raster[i] = (p & unchecked((int)0xFF00FF00)) | ((p & 0xFF) << 16) | ((p >> 16) & 0xFF);
            }

            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(raster, y * width, IntPtr.Add(bits.Scan0, y * bits.Stride), width);
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            bitmap.SetResolution((float)dpiX, (float)dpiY);
            return bitmap;
        }

        /// <summary>
        /// Writes the bitmaps as the pages of one TIFF, each at its own resolution: CCITT G4
        /// bilevel when every pixel is black or white, otherwise 8-bit RGB with LZW.
        /// </summary>
        internal static byte[] WriteTiff(params Bitmap[] bitmaps)
        {
            var output = new MemoryStream();
            using (LibTiff tif = LibTiff.ClientOpen("image.tif", "w", output, new TiffStream()))
            {
                for (int page = 0; page < bitmaps.Length; page++)
                {
                    if (bitmaps.Length > 1)
                    {
                        tif.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                        tif.SetField(TiffTag.PAGENUMBER, page, bitmaps.Length);
                    }
                    WritePage(tif, bitmaps[page]);
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Writes one bitmap as the current page of an open TIFF and ends the page.
        /// </summary>
        private static void WritePage(LibTiff tif, Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            bool bilevel;
            int[] pixels = ReadPixels(bitmap, out bilevel);

            {
                SetPageFields(tif, width, height, bitmap.HorizontalResolution, bitmap.VerticalResolution);

                if (bilevel)
                {
                    tif.SetField(TiffTag.BITSPERSAMPLE, 1);
                    tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tif.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                    tif.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                    tif.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                    tif.SetField(TiffTag.ROWSPERSTRIP, height);

                    var line = new byte[(width + 7) / 8];
                    for (int y = 0; y < height; y++)
                    {
                        Array.Clear(line, 0, line.Length);
                        for (int x = 0; x < width; x++)
                        {
                            if ((pixels[y * width + x] & 0xFFFFFF) == 0)
                            {
                                line[x >> 3] |= (byte)(0x80 >> (x & 7));
                            }
                        }
                        tif.WriteScanline(line, y);
                    }
                }
                else
                {
                    SetRgbLzwFields(tif);

                    var line = new byte[width * 3];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            int p = pixels[y * width + x];
                            line[x * 3] = (byte)(p >> 16);
                            line[x * 3 + 1] = (byte)(p >> 8);
                            line[x * 3 + 2] = (byte)p;
                        }
                        tif.WriteScanline(line, y);
                    }
                }
                tif.WriteDirectory();
            }
        }

        /// <summary>
        /// The pixels of a bitmap drawn on white, as 32-bit ARGB values row by row; bilevel tells
        /// whether every pixel is black or white.
        /// </summary>
        internal static int[] ReadPixels(Bitmap bitmap, out bool bilevel)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            var pixels = new int[width * height];
            using (Bitmap argb = To32bpp(bitmap))
            {
                BitmapData bits = argb.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(IntPtr.Add(bits.Scan0, y * bits.Stride), pixels, y * width, width);
                    }
                }
                finally
                {
                    argb.UnlockBits(bits);
                }
            }

            bilevel = true;
            foreach (int p in pixels)
            {
                int rgb = p & 0xFFFFFF;
                if (rgb != 0 && rgb != 0xFFFFFF)
                {
                    bilevel = false;
                    break;
                }
            }
            return pixels;
        }

        /// <summary>
        /// Sets the size and resolution (dots per inch) of the page being written.
        /// </summary>
        internal static void SetPageFields(LibTiff tif, int width, int height, double dpiX, double dpiY)
        {
            tif.SetField(TiffTag.IMAGEWIDTH, width);
            tif.SetField(TiffTag.IMAGELENGTH, height);
            tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tif.SetField(TiffTag.XRESOLUTION, dpiX);
            tif.SetField(TiffTag.YRESOLUTION, dpiY);
            tif.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
        }

        /// <summary>
        /// Sets up the page being written (after SetPageFields) as 8-bit RGB with LZW.
        /// </summary>
        internal static void SetRgbLzwFields(LibTiff tif)
        {
            tif.SetField(TiffTag.BITSPERSAMPLE, 8);
            tif.SetField(TiffTag.SAMPLESPERPIXEL, 3);
            tif.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
            tif.SetField(TiffTag.COMPRESSION, Compression.LZW);
            tif.SetField(TiffTag.ROWSPERSTRIP, tif.DefaultStripSize(0));
        }

        internal static byte[] ToPng(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Resolution of the current page of an open TIFF in dots per inch; 72 when it has none.
        /// </summary>
        internal static void ReadResolution(LibTiff tif, out double dpiX, out double dpiY)
        {
            FieldValue[] x = tif.GetField(TiffTag.XRESOLUTION);
            FieldValue[] y = tif.GetField(TiffTag.YRESOLUTION);
            FieldValue[] unit = tif.GetField(TiffTag.RESOLUTIONUNIT);
            dpiX = x == null ? 0 : x[0].ToDouble();
            dpiY = y == null ? 0 : y[0].ToDouble();
            if (unit != null && (ResUnit)unit[0].ToInt() == ResUnit.CENTIMETER)
            {
                dpiX *= 2.54;
                dpiY *= 2.54;
            }
            if (dpiX <= 0)
            {
                dpiX = dpiY > 0 ? dpiY : 72;
            }
            if (dpiY <= 0)
            {
                dpiY = dpiX;
            }
        }

        private static void ReadGeometry(byte[] data, out int width, out int height, out double dpiX, out double dpiY)
        {
            if (IsTiff(data))
            {
                using (LibTiff tif = OpenRead(data))
                {
                    width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    ReadResolution(tif, out dpiX, out dpiY);
                }
                return;
            }

            using (var stream = new MemoryStream(data))
            using (Image image = Image.FromStream(stream))
            {
                width = image.Width;
                height = image.Height;
                dpiX = image.HorizontalResolution > 0 ? image.HorizontalResolution : 72;
                dpiY = image.VerticalResolution > 0 ? image.VerticalResolution : dpiX;
            }
        }

        private static Bitmap To32bpp(Bitmap bitmap)
        {
            var copy = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            copy.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            using (Graphics g = Graphics.FromImage(copy))
            {
                g.Clear(Color.White);
                g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
            }
            return copy;
        }

        /// <summary>
        /// A white letter page with the message in black, centred near the top and wrapped to
        /// the page width; pure black and white so that it stores as a bilevel image.
        /// </summary>
        private static Bitmap DrawMessagePage(string message, bool includeDate)
        {
            int width = (int)(8.5 * MessageDpi);
            int height = 11 * MessageDpi;
            int margin = MessageDpi;

            var page = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            page.SetResolution(MessageDpi, MessageDpi);
            using (Graphics g = Graphics.FromImage(page))
            using (var font = new Font(FontFamily.GenericSansSerif, MessageDpi / 5f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var smallFont = new Font(FontFamily.GenericSansSerif, MessageDpi / 8f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near })
            {
                g.Clear(Color.White);
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;

                var area = new RectangleF(margin, margin * 2, width - 2 * margin, height - 4 * margin);
                string text = message ?? string.Empty;
                g.DrawString(text, font, Brushes.Black, area, format);

                if (includeDate)
                {
                    SizeF used = g.MeasureString(text, font, (int)area.Width, format);
                    var dateArea = new RectangleF(area.X, area.Y + used.Height + MessageDpi / 4f, area.Width, MessageDpi);
                    g.DrawString(DateTime.Now.ToString("MM/dd/yyyy h:mm:ss tt"), smallFont, Brushes.Black, dateArea, format);
                }
            }
            ToBlackAndWhite(page);
            return page;
        }

        /// <summary>
        /// Turns every pixel to pure black or white by its brightness, undoing any smoothing of
        /// the drawn text.
        /// </summary>
        private static void ToBlackAndWhite(Bitmap page)
        {
            var rect = new Rectangle(0, 0, page.Width, page.Height);
            BitmapData bits = page.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                var line = new int[page.Width];
                for (int y = 0; y < page.Height; y++)
                {
                    IntPtr row = IntPtr.Add(bits.Scan0, y * bits.Stride);
                    Marshal.Copy(row, line, 0, line.Length);
                    for (int x = 0; x < line.Length; x++)
                    {
                        int p = line[x];
                        int brightness = (((p >> 16) & 0xFF) * 299 + ((p >> 8) & 0xFF) * 587 + (p & 0xFF) * 114) / 1000;
                        line[x] = brightness < 160 ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF);
                    }
                    Marshal.Copy(line, 0, row, line.Length);
                }
            }
            finally
            {
                page.UnlockBits(bits);
            }
        }
    }
}
