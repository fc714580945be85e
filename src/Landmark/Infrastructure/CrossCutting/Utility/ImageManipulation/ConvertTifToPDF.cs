/*
 * Moves page images between TIFF and PDF in both directions. In ConvertUsingABCPDF, each Bitmap
 * that Tiff.ReadPages returns for an input becomes one PDF page, laid out through TiffPdfWriter.
 * PDFToSeperateTiffPages goes the other way. For each PDF page, FindLargestImage picks the image
 * XObject with the most pixels, and ImageToTiff turns it into a single-page TIFF according to its
 * filter and color space. Any page it cannot handle falls back to BlankPage. Small readers resolve
 * PDF entries that may be a name, an array or an indirect reference before ImageToTiff and
 * FaxToTiff test them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using BitMiracle.LibTiff.Classic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using LibTiff = BitMiracle.LibTiff.Classic.Tiff;

namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// Conversions between TIFF pages and PDF for eRecording uploads, with PDFsharp and
    /// LibTiff.NET. PDF pages are turned back into TIFF by taking the page's scanned image out
    /// of the PDF (PDFsharp does not render page content): JPEG (DCT), CCITT fax and
    /// Flate/LZW/uncompressed gray, RGB, CMYK and indexed images are read; a page without such an
    /// image becomes a blank page of the page's size.
    /// </summary>
    public static class ConvertTifToPDF
    {
        /// <summary>
        /// US letter size in PDF points (72 per inch): 8.5 × 11 inches.
        /// </summary>
        private const double LetterWidth = 612;
        private const double LetterHeight = 792;

        /// <summary>
        /// A PDF with one page for every page of the given TIFFs. With recordHeight each PDF
        /// page has the recorded size of its image; otherwise the page is letter size (turned to
        /// landscape for a wide image) and the image is placed at its recorded size, shrunk to
        /// fit when larger, or always scaled to fill the page when plotScaling is set. title, when
        /// given, becomes the PDF's document title.
        /// </summary>
        public static byte[] ConvertUsingABCPDF(byte[][] tiffPages, string title, bool recordHeight, bool plotScaling)
        {
            using (var document = new PdfDocument())
            {
                if (!string.IsNullOrWhiteSpace(title))
                {
                    document.Info.Title = title;
                }

                // A null array gives a document with no pages. Each TIFF may give several bitmaps,
                // and every one becomes its own PDF page, in order.
                foreach (byte[] tiff in tiffPages ?? new byte[0][])
                {
                    foreach (Bitmap bitmap in Tiff.ReadPages(tiff))
                    {
                        // Each bitmap is disposed right after its page has been added.
                        using (bitmap)
                        {
                            if (recordHeight)
                            {
                                TiffPdfWriter.AddImagePage(document, bitmap);
                                continue;
                            }
                            // Orientation compares physical size in inches, not pixels. Example:
                            // 3300 × 2550 pixels at 300 dpi is 11 × 8.5 inches, so the page
                            // becomes 792 × 612 points. The same pixels at 300 × 200 dpi are 11 ×
                            // 12.75 inches and stay portrait.
                            bool landscape = bitmap.Width / bitmap.HorizontalResolution > bitmap.Height / bitmap.VerticalResolution;
                            PdfPage page = document.AddPage();
                            page.Width = XUnit.FromPoint(landscape ? LetterHeight : LetterWidth);
                            page.Height = XUnit.FromPoint(landscape ? LetterWidth : LetterHeight);
                            TiffPdfWriter.DrawFitted(page, bitmap, plotScaling);
                        }
                    }
                }

                using (var output = new MemoryStream())
                {
                    // Passing false keeps the MemoryStream open so that ToArray can read it
                    // afterwards.
                    document.Save(output, false);
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// Number of pages of the PDF file at path.
        /// </summary>
        public static int GetPdfPageCount(string path)
        {
            // Import mode is enough to read the page count; the file is not opened for changes.
            using (PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                return document.PageCount;
            }
        }

        /// <summary>
        /// One single-page TIFF per PDF page, made from the page's scanned image, with the
        /// resolution that fits the image to the page. defaultDpi (300 when 0) is the resolution
        /// of the blank page made for a page without a readable image.
        /// </summary>
        public static List<byte[]> PDFToSeperateTiffPages(byte[] pdfData, int defaultDpi)
        {
            // Zero or a negative defaultDpi means 300.
            int blankDpi = defaultDpi > 0 ? defaultDpi : 300;
            var pages = new List<byte[]>();
            using (var stream = new MemoryStream(pdfData))
            using (PdfDocument document = PdfReader.Open(stream, PdfDocumentOpenMode.Import))
            {
                foreach (PdfPage page in document.Pages)
                {
                    double pageWidth = page.Width.Point;
                    double pageHeight = page.Height.Point;
                    // Only the page's own /Resources entry is searched. The image found there
                    // stands for the whole page, whatever part of the page it actually covers.
                    PdfDictionary image = FindLargestImage(page.Elements.GetDictionary("/Resources"), 0);
                    byte[] tiff = null;
                    if (image != null)
                    {
                        // Any exception while converting the image is swallowed, so that page gets
                        // a blank page instead of stopping the whole document.
                        try
                        {
                            tiff = ImageToTiff(image, pageWidth, pageHeight);
                        }
                        catch
                        {
                            tiff = null;
                        }
                    }
                    // Exactly one TIFF is added per PDF page, so the page order and count match
                    // the PDF.
                    pages.Add(tiff ?? BlankPage(pageWidth, pageHeight, blankDpi));
                }
            }
            return pages;
        }

        /// <summary>
        /// The image XObject with the most pixels among the resources, looking into form XObjects
        /// a few levels deep.
        /// </summary>
        private static PdfDictionary FindLargestImage(PdfDictionary resources, int depth)
        {
            // depth limits the descent through nested form XObjects to four levels (0 to 3). This
            // also stops a form that refers back to itself from recursing forever.
            if (resources == null || depth > 3)
            {
                return null;
            }
            PdfDictionary xobjects = resources.Elements.GetDictionary("/XObject");
            if (xobjects == null)
            {
                return null;
            }

            PdfDictionary best = null;
            long bestArea = 0;
            foreach (string key in xobjects.Elements.Keys)
            {
                PdfDictionary xobject = xobjects.Elements.GetDictionary(key);
                if (xobject == null)
                {
                    continue;
                }
                string subtype = xobject.Elements.GetName("/Subtype");
                // An image counts directly. A form is searched through its own resources, and its
                // largest image competes with the rest. Other subtypes are ignored.
                PdfDictionary candidate = subtype == "/Image"
                    ? xobject
                    : subtype == "/Form" ? FindLargestImage(xobject.Elements.GetDictionary("/Resources"), depth + 1) : null;
                if (candidate == null)
                {
                    continue;
                }
                // The pixel count is taken as a long so large scans cannot overflow int: 50000 ×
                // 50000 is 2.5 billion. A missing /Width or /Height reads as 0, so such an entry
                // never beats a bestArea of 0. On a tie, the first key found is kept.
                long area = (long)candidate.Elements.GetInteger("/Width") * candidate.Elements.GetInteger("/Height");
                if (area > bestArea)
                {
                    best = candidate;
                    bestArea = area;
                }
            }
            return best;
        }

        private static byte[] ImageToTiff(PdfDictionary image, double pageWidth, double pageHeight)
        {
            int width = image.Elements.GetInteger("/Width");
            int height = image.Elements.GetInteger("/Height");
            // The resolution is set so the image fills the whole page: pixels per point times 72.
            // Example: 2550 × 3300 pixels on a 612 × 792 point page gives 300 × 300 dpi. Where and
            // how large the image is actually drawn is ignored.
            double dpiX = Math.Round(width * 72.0 / pageWidth);
            double dpiY = Math.Round(height * 72.0 / pageHeight);
            string filter = FilterName(image);

            // DCT data is a complete JPEG file, so the still-encoded stream (Value, not
            // UnfilteredValue) is decoded by GDI+ and written out as a new TIFF.
            if (filter == "/DCTDecode")
            {
                using (var stream = new MemoryStream(image.Stream.Value))
                using (var jpeg = new Bitmap(stream))
                {
                    jpeg.SetResolution((float)dpiX, (float)dpiY);
                    return Tiff.WriteTiff(jpeg);
                }
            }

            if (filter == "/CCITTFaxDecode")
            {
                return FaxToTiff(image, width, height, dpiX, dpiY);
            }

            // Any other single filter, and a chain of several (reported as "/Chained"), is not
            // decoded here. Returning null makes the caller use a blank page.
            if (filter != null && filter != "/FlateDecode" && filter != "/LZWDecode")
            {
                return null;
            }

            // With no filter, the stream already holds raw samples; otherwise UnfilteredValue
            // gives the Flate- or LZW-decoded bytes.
            byte[] samples = filter == null ? image.Stream.Value : image.Stream.UnfilteredValue;
            // An image mask is taken as 1 bit per sample, whatever /BitsPerComponent says.
            int bits = image.Elements.GetBoolean("/ImageMask") ? 1 : image.Elements.GetInteger("/BitsPerComponent");
            bool inverted = IsDecodeInverted(image);

            PdfItem colorSpace = Resolve(image.Elements["/ColorSpace"]);
            string space = ColorSpaceName(colorSpace);
            int components;
            Photometric photometric;
            byte[] palette = null;
            // Gray images and masks write one sample per pixel; a [1 0] Decode flips which value
            // is white, which matches MINISWHITE.
            if (image.Elements.GetBoolean("/ImageMask") || space == "/DeviceGray" || space == "/CalGray")
            {
                components = 1;
                photometric = inverted ? Photometric.MINISWHITE : Photometric.MINISBLACK;
            }
            else if (space == "/DeviceRGB" || space == "/CalRGB")
            {
                components = 3;
                photometric = Photometric.RGB;
            }
            else if (space == "/DeviceCMYK")
            {
                components = 4;
                photometric = Photometric.SEPARATED;
            }
            else if (space == "/ICCBased")
            {
                // [/ICCBased stream] takes its component count from the profile stream's /N: 1 is
                // written as gray, 4 as CMYK and any other count as RGB. A profile that cannot be
                // resolved is taken as RGB.
                var icc = Resolve(((PdfArray)colorSpace).Elements[1]) as PdfDictionary;
                components = icc == null ? 3 : icc.Elements.GetInteger("/N");
                photometric = components == 1 ? Photometric.MINISBLACK : components == 4 ? Photometric.SEPARATED : Photometric.RGB;
            }
            else if (space == "/Indexed")
            {
                // Indexed images hold one index per pixel. Setting palette sends them to the
                // branch below, which expands each index through the lookup table; the photometric
                // set here is not written on that path.
                components = 1;
                photometric = Photometric.RGB;
                palette = IndexedPalette((PdfArray)colorSpace);
                if (palette == null)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            // PDF rows end on a byte boundary, hence the round-up. Example: 2550 pixels of 1-bit
            // gray need (2550 + 7) / 8 = 319 bytes per row; 1000 pixels of 8-bit RGB need 3000.
            int rowBytes = (width * components * bits + 7) / 8;
            // Sample data that is too short, or any depth other than 1 or 8 bits, gives null and
            // so a blank page.
            if (samples == null || samples.Length < rowBytes * height || (bits != 1 && bits != 8))
            {
                return null;
            }

            var output = new MemoryStream();
            using (LibTiff tif = LibTiff.ClientOpen("page.tif", "w", output, new TiffStream()))
            {
                Tiff.SetPageFields(tif, width, height, dpiX, dpiY);

                if (palette != null)
                {
                    // Indexed samples are expanded to RGB.
                    Tiff.SetRgbLzwFields(tif);
                    var line = new byte[width * 3];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // With 8 bits, each byte is an index; with 1 bit, the index is one
                            // bit, most significant bit first. Example: x = 10 reads byte 1 of the
                            // row, shifted right by 7 - 2 = 5.
                            int index = bits == 8
                                ? samples[y * rowBytes + x]
                                : (samples[y * rowBytes + (x >> 3)] >> (7 - (x & 7))) & 1;
                            // An index past the end of the table uses its last entry instead of
                            // reading out of range. Example: a 6-byte table (2 colors) and index 5
                            // give min(15, 3) = 3, the second color.
                            int offset = Math.Min(index * 3, palette.Length - 3);
                            line[x * 3] = palette[offset];
                            line[x * 3 + 1] = palette[offset + 1];
                            line[x * 3 + 2] = palette[offset + 2];
                        }
                        tif.WriteScanline(line, y);
                    }
                }
                else
                {
                    tif.SetField(TiffTag.BITSPERSAMPLE, bits);
                    tif.SetField(TiffTag.SAMPLESPERPIXEL, components);
                    tif.SetField(TiffTag.PHOTOMETRIC, photometric);
                    // Bilevel gray is stored as CCITT Group 4 in one strip that spans the whole
                    // height. Every other layout uses LZW with the library's default strip height.
                    if (components == 1 && bits == 1)
                    {
                        tif.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                        tif.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                        tif.SetField(TiffTag.ROWSPERSTRIP, height);
                    }
                    else
                    {
                        tif.SetField(TiffTag.COMPRESSION, Compression.LZW);
                        tif.SetField(TiffTag.ROWSPERSTRIP, tif.DefaultStripSize(0));
                        if (components == 4)
                        {
                            tif.SetField(TiffTag.INKSET, InkSet.CMYK);
                        }
                    }
                    // Rows are copied exactly as the PDF stores them, with no conversion, so the
                    // PDF's sample layout must match what the TIFF fields above describe.
                    var line = new byte[rowBytes];
                    for (int y = 0; y < height; y++)
                    {
                        Buffer.BlockCopy(samples, y * rowBytes, line, 0, rowBytes);
                        tif.WriteScanline(line, y);
                    }
                }
                tif.WriteDirectory();
            }
            return output.ToArray();
        }

        /// <summary>
        /// Wraps CCITT fax data unchanged in a TIFF of the matching compression.
        /// </summary>
        private static byte[] FaxToTiff(PdfDictionary image, int width, int height, double dpiX, double dpiY)
        {
            PdfDictionary parms = DecodeParms(image);
            // A missing /K means 0. Without /Columns, the image's /Width is used as the fax line
            // width.
            int k = parms == null ? 0 : parms.Elements.GetInteger("/K");
            int columns = parms != null && parms.Elements.ContainsKey("/Columns") ? parms.Elements.GetInteger("/Columns") : width;
            bool blackIs1 = parms != null && parms.Elements.GetBoolean("/BlackIs1");
            bool encodedByteAlign = parms != null && parms.Elements.GetBoolean("/EncodedByteAlign");

            // The fax codes black runs; they show black unless BlackIs1 or a [1 0] Decode turns
            // them white (not both).
            bool blackRunsAreBlack = !blackIs1 ^ IsDecodeInverted(image);
            byte[] data = image.Stream.Value;

            var output = new MemoryStream();
            using (LibTiff tif = LibTiff.ClientOpen("page.tif", "w", output, new TiffStream()))
            {
                tif.SetField(TiffTag.IMAGEWIDTH, columns);
                tif.SetField(TiffTag.IMAGELENGTH, height);
                tif.SetField(TiffTag.BITSPERSAMPLE, 1);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tif.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                // Worked cases of the flag: no BlackIs1 and no Decode gives MINISWHITE; BlackIs1
                // alone gives MINISBLACK; BlackIs1 together with a [1 0] Decode gives MINISWHITE
                // again.
                tif.SetField(TiffTag.PHOTOMETRIC, blackRunsAreBlack ? Photometric.MINISWHITE : Photometric.MINISBLACK);
                tif.SetField(TiffTag.XRESOLUTION, dpiX);
                tif.SetField(TiffTag.YRESOLUTION, dpiY);
                tif.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                tif.SetField(TiffTag.ROWSPERSTRIP, height);
                // K < 0 is pure two-dimensional Group 4. K = 0 is one-dimensional Group 3, and K >
                // 0 is mixed Group 3, marked by ENCODING2D. EncodedByteAlign maps to FILLBITS.
                if (k < 0)
                {
                    tif.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                }
                else
                {
                    tif.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX3);
                    Group3Opt options = k > 0 ? Group3Opt.ENCODING2D : 0;
                    if (encodedByteAlign)
                    {
                        options |= Group3Opt.FILLBITS;
                    }
                    tif.SetField(TiffTag.T4OPTIONS, options);
                }
                // The whole encoded stream is written as strip 0, which is why ROWSPERSTRIP equals
                // the full height.
                tif.WriteRawStrip(0, data, data.Length);
                tif.WriteDirectory();
            }
            return output.ToArray();
        }

        /// <summary>
        /// A white bilevel page of the given size in points.
        /// </summary>
        private static byte[] BlankPage(double pageWidth, double pageHeight, int dpi)
        {
            // Converts points to pixels at the given resolution. Example: 612 × 792 points at 300
            // dpi gives 2550 × 3300 pixels. Max(1, ...) keeps a zero-size page from asking GDI+
            // for a Bitmap with no pixels, which it rejects.
            int width = Math.Max(1, (int)Math.Round(pageWidth / 72.0 * dpi));
            int height = Math.Max(1, (int)Math.Round(pageHeight / 72.0 * dpi));
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.SetResolution(dpi, dpi);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                }
                return Tiff.WriteTiff(bitmap);
            }
        }

        /// <summary>
        /// Reads /Filter as either a name or an array of names. A one-element array is treated like
        /// the name itself. No filter returns null, which ImageToTiff takes as raw data.
        /// </summary>
        private static string FilterName(PdfDictionary image)
        {
            PdfItem filter = Resolve(image.Elements["/Filter"]);
            var name = filter as PdfName;
            if (name != null)
            {
                return name.Value;
            }
            var array = filter as PdfArray;
            if (array != null && array.Elements.Count == 1)
            {
                var single = Resolve(array.Elements[0]) as PdfName;
                return single == null ? null : single.Value;
            }
            // Several filters return "/Chained", which ImageToTiff does not accept; an empty
            // array, or a one-element array whose entry is not a name, returns null.
            return array != null && array.Elements.Count > 1 ? "/Chained" : null;
        }

        private static PdfDictionary DecodeParms(PdfDictionary image)
        {
            PdfItem parms = Resolve(image.Elements["/DecodeParms"]);
            var array = parms as PdfArray;
            if (array != null)
            {
                // In the array form, the first parameter dictionary belongs to the first filter,
                // the only one this code decodes.
                return array.Elements.Count > 0 ? Resolve(array.Elements[0]) as PdfDictionary : null;
            }
            return parms as PdfDictionary;
        }

        private static bool IsDecodeInverted(PdfDictionary image)
        {
            var decode = Resolve(image.Elements["/Decode"]) as PdfArray;
            // Only the first pair of /Decode is checked: [1 0] counts as inverted, while [0 1] or
            // no array does not.
            return decode != null && decode.Elements.Count >= 2 && decode.Elements.GetReal(0) > decode.Elements.GetReal(1);
        }

        private static string ColorSpaceName(PdfItem colorSpace)
        {
            var name = colorSpace as PdfName;
            if (name != null)
            {
                return name.Value;
            }
            var array = colorSpace as PdfArray;
            // For an array color space, the family is its first entry, so an array that starts
            // with /Indexed reads as "/Indexed".
            if (array != null && array.Elements.Count > 0)
            {
                var first = Resolve(array.Elements[0]) as PdfName;
                return first == null ? null : first.Value;
            }
            return null;
        }

        /// <summary>
        /// The RGB lookup table of an [/Indexed /DeviceRGB hival lookup] color space; null for
        /// any other base.
        /// </summary>
        private static byte[] IndexedPalette(PdfArray colorSpace)
        {
            // An Indexed color space is [/Indexed base hival lookup]. Fewer than four entries, or
            // a base other than /DeviceRGB, returns null, and ImageToTiff then falls back to a
            // blank page.
            if (colorSpace.Elements.Count < 4 || ColorSpaceName(Resolve(colorSpace.Elements[1])) != "/DeviceRGB")
            {
                return null;
            }
            PdfItem lookup = Resolve(colorSpace.Elements[3]);
            var text = lookup as PdfString;
            if (text != null)
            {
                string value = text.Value;
                var bytes = new byte[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    // Each character's low 8 bits become one table byte; every three bytes make
                    // one RGB entry.
                    bytes[i] = (byte)value[i];
                }
                // Fewer than 3 bytes cannot hold even one color, so the table is refused.
                return bytes.Length >= 3 ? bytes : null;
            }
            var stream = lookup as PdfDictionary;
            if (stream != null && stream.Stream != null)
            {
                // A lookup given as a stream is read after its filters are undone.
                byte[] bytes = stream.Stream.UnfilteredValue;
                return bytes != null && bytes.Length >= 3 ? bytes : null;
            }
            return null;
        }

        /// <summary>
        /// Entries such as /Filter or /ColorSpace may be indirect references; following the
        /// reference here lets the helpers test the type of the actual object.
        /// </summary>
        private static PdfItem Resolve(PdfItem item)
        {
            var reference = item as PdfSharp.Pdf.Advanced.PdfReference;
            return reference != null ? reference.Value : item;
        }
    }
}
