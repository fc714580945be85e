// Stand-in for WebSupergoo.ABCpdf11.Doc (ABCpdf, a commercial PDF library that cannot be had):
// the members the site calls, building the PDF with PDFsharp and reading TIFF with LibTiff.NET
// through the project's ImageManipulation helpers. Pages are letter size, as ABCpdf's default.
using System;
using System.Drawing;
using System.IO;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace WebSupergoo.ABCpdf11
{
    public class Doc : IDisposable
    {
        private readonly PdfDocument _document = new PdfDocument();

        /// <summary>
        /// Id (1-based number) of the current page; 0 before the first page is added.
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Adds a letter page after the last one and returns its id; the current page is not
        /// changed.
        /// </summary>
        public int AddPage()
        {
            PdfPage page = _document.AddPage();
            page.Width = XUnit.FromPoint(612);
            page.Height = XUnit.FromPoint(792);
            return _document.PageCount;
        }

        /// <summary>
        /// Draws the image (the first page of a TIFF) on the current page, scaled to fit the page
        /// keeping its proportions; returns an id for the placed image.
        /// </summary>
        public int AddImage(XImage image)
        {
            if (Page < 1 || Page > _document.PageCount)
            {
                throw new InvalidOperationException("There is no current page to add the image to.");
            }
            if (image == null || image.Data == null)
            {
                throw new ArgumentException("The image has no data.");
            }

            PdfPage page = _document.Pages[Page - 1];
            double pageWidth = page.Width.Point;
            double pageHeight = page.Height.Point;
            var bitmaps = Tiff.ReadPages(image.Data);
            try
            {
                Bitmap bitmap = bitmaps[0];
                double width = bitmap.Width * 72.0 / bitmap.HorizontalResolution;
                double height = bitmap.Height * 72.0 / bitmap.VerticalResolution;
                double scale = Math.Min(pageWidth / width, pageHeight / height);
                TiffPdfWriter.DrawImage(page, bitmap, new XRect(0, 0, width * scale, height * scale));
            }
            finally
            {
                foreach (Bitmap bitmap in bitmaps)
                {
                    bitmap.Dispose();
                }
            }
            return Page;
        }

        /// <summary>
        /// The document as PDF bytes.
        /// </summary>
        public byte[] GetData()
        {
            using (var output = new MemoryStream())
            {
                _document.Save(output, false);
                return output.ToArray();
            }
        }

        public void Dispose()
        {
            _document.Dispose();
        }
    }
}
