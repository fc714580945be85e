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
        /// keeping its proportions, at the top and centred across; returns an id for the placed image.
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

            var bitmaps = Tiff.ReadPages(image.Data);
            try
            {
                TiffPdfWriter.DrawFitted(_document.Pages[Page - 1], bitmaps[0], true);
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
