/*
 * Splits a multi-page TIFF into separate single-page TIFF files held in memory.
 * SinglePageFromMultiPage walks the input's directories in order. For each page it first tries
 * CopyPage, which copies the page's tags listed in PageTags and its still-compressed strips or
 * tiles into a new TIFF without decoding them. When that copy throws, the page is read into a
 * Bitmap and written again through the Tiff helpers. Both paths work on the reader's current
 * directory, so each page is selected with SetDirectory before either one runs.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using BitMiracle.LibTiff.Classic;
using LibTiff = BitMiracle.LibTiff.Classic.Tiff;

namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// Multi-page TIFF handling with BitMiracle LibTiff.NET.
    /// </summary>
    public static class BitMiracleWrap
    {
        /// <summary>
        /// Tags carried over to each single page; strip and tile offsets are rebuilt by the writer.
        /// </summary>
        private static readonly TiffTag[] PageTags =
        {
            TiffTag.SUBFILETYPE, TiffTag.IMAGEWIDTH, TiffTag.IMAGELENGTH, TiffTag.BITSPERSAMPLE,
            TiffTag.COMPRESSION, TiffTag.PHOTOMETRIC, TiffTag.THRESHHOLDING, TiffTag.FILLORDER,
            TiffTag.DOCUMENTNAME, TiffTag.IMAGEDESCRIPTION, TiffTag.MAKE, TiffTag.MODEL,
            TiffTag.ORIENTATION, TiffTag.SAMPLESPERPIXEL, TiffTag.ROWSPERSTRIP,
            TiffTag.MINSAMPLEVALUE, TiffTag.MAXSAMPLEVALUE, TiffTag.XRESOLUTION, TiffTag.YRESOLUTION,
            TiffTag.PLANARCONFIG, TiffTag.T4OPTIONS, TiffTag.T6OPTIONS, TiffTag.RESOLUTIONUNIT,
            TiffTag.SOFTWARE, TiffTag.DATETIME, TiffTag.ARTIST, TiffTag.PREDICTOR, TiffTag.COLORMAP,
            TiffTag.TILEWIDTH, TiffTag.TILELENGTH, TiffTag.EXTRASAMPLES, TiffTag.SAMPLEFORMAT,
            TiffTag.JPEGTABLES, TiffTag.YCBCRSUBSAMPLING, TiffTag.YCBCRPOSITIONING,
            TiffTag.REFERENCEBLACKWHITE
        };

        /// <summary>
        /// Splits a TIFF into one single-page TIFF per page, from page firstPage (0-based) on.
        /// Each page keeps its own encoded data and tags (compression, resolution, ...); a page
        /// whose data cannot be copied as is (old-style JPEG) is decoded and written anew.
        /// </summary>
        public static List<byte[]> SinglePageFromMultiPage(byte[] tiffData, int firstPage)
        {
            var pages = new List<byte[]>();
            using (LibTiff input = Tiff.OpenRead(tiffData))
            {
                short count = input.NumberOfDirectories();
                // A negative firstPage starts at 0, and a firstPage at or past the page count
                // gives an empty list. Example: a 5-page file with firstPage 2 returns pages 2, 3
                // and 4.
                for (short page = (short)(firstPage < 0 ? 0 : firstPage); page < count; page++)
                {
                    input.SetDirectory(page);
                    byte[] single;
                    try
                    {
                        // Any exception from the raw copy, not only the old-style JPEG one, sends
                        // the page down the decode-and-rewrite path. An exception thrown there is
                        // not caught and ends the whole split.
                        single = CopyPage(input);
                    }
                    catch
                    {
                        // Selects the page again so the fallback reads this page, whatever state
                        // the failed copy left the reader in.
                        input.SetDirectory(page);
                        using (Bitmap bitmap = Tiff.ReadPage(input))
                        {
                            single = Tiff.WriteTiff(bitmap);
                        }
                    }
                    pages.Add(single);
                }
            }
            return pages;
        }

        private static byte[] CopyPage(LibTiff input)
        {
            FieldValue[] compression = input.GetField(TiffTag.COMPRESSION);
            // Old-style JPEG is thrown out here on purpose so that the caller's catch re-encodes
            // it instead of copying its raw data.
            if (compression != null && (Compression)compression[0].ToInt() == Compression.OJPEG)
            {
                throw new System.NotSupportedException("Old-style JPEG data is re-encoded.");
            }

            var output = new MemoryStream();
            using (LibTiff tif = LibTiff.ClientOpen("page.tif", "w", output, new TiffStream()))
            {
                // Tags the page lacks return null and are skipped. The offsets and byte counts of
                // strips and tiles are not in PageTags, because the writer fills them in as the
                // raw data is written below.
                foreach (TiffTag tag in PageTags)
                {
                    FieldValue[] value = input.GetField(tag);
                    if (value == null)
                    {
                        continue;
                    }
                    // Each FieldValue is unwrapped to its plain value, so SetField gets the same
                    // values, in the same order, that the reader returned.
                    var args = new object[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        args[i] = value[i].Value;
                    }
                    tif.SetField(tag, args);
                }

                // Strips and tiles are copied byte for byte, so the page keeps its compression and
                // is never decoded. This works only because COMPRESSION and the related tags were
                // copied first.
                if (input.IsTiled())
                {
                    int tiles = input.NumberOfTiles();
                    for (int t = 0; t < tiles; t++)
                    {
                        int size = (int)input.RawTileSize(t);
                        var buffer = new byte[size];
                        int read = input.ReadRawTile(t, buffer, 0, size);
                        // A negative count marks a read or write failure; only the bytes actually
                        // read are written.
                        if (read < 0 || tif.WriteRawTile(t, buffer, read) < 0)
                        {
                            throw new IOException("A TIFF tile cannot be copied.");
                        }
                    }
                }
                else
                {
                    int strips = input.NumberOfStrips();
                    for (int s = 0; s < strips; s++)
                    {
                        int size = (int)input.RawStripSize(s);
                        var buffer = new byte[size];
                        int read = input.ReadRawStrip(s, buffer, 0, size);
                        if (read < 0 || tif.WriteRawStrip(s, buffer, read) < 0)
                        {
                            throw new IOException("A TIFF strip cannot be copied.");
                        }
                    }
                }
                // Finishes the single directory. The stream is read only after the using block has
                // disposed the writer.
                tif.WriteDirectory();
            }
            return output.ToArray();
        }
    }
}
