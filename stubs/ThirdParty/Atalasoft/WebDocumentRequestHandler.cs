// Stand-in for Atalasoft.Imaging.WebControls.WebDocumentRequestHandler (Atalasoft DotImage web
// document viewer, which cannot be had): the HTTP handler base class behind WebDocViewer.ashx.
// It serves the documents of the capture upload folder (see WebCaptureRequestHandler.UploadPath):
// "document=name" answers the page count as JSON, "document=name&page=n" the 0-based page n as
// PNG, read with the project's TIFF helpers. A PDF is not rendered: its page count comes from
// PDFsharp and each page is a plain image that names the page.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using Newtonsoft.Json;

namespace Atalasoft.Imaging.WebControls
{
    public class WebDocumentRequestHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string folder = Capture.WebCaptureRequestHandler.DefaultUploadPath(context);
            string name = Path.GetFileName(context.Request["document"] ?? string.Empty);
            string path = Path.Combine(folder, name);
            if (name.Length == 0 || !File.Exists(path))
            {
                throw new HttpException(404, "Document not found.");
            }

            bool pdf = Path.GetExtension(name).Equals(".pdf", StringComparison.OrdinalIgnoreCase);
            List<Bitmap> pages = pdf ? new List<Bitmap>() : Tiff.ReadPages(File.ReadAllBytes(path));
            try
            {
                int pageCount = pdf ? ConvertTifToPDF.GetPdfPageCount(path) : pages.Count;
                int page;
                if (!int.TryParse(context.Request["page"], out page))
                {
                    context.Response.ContentType = "application/json";
                    context.Response.Write(JsonConvert.SerializeObject(new Dictionary<string, int> { { "pageCount", pageCount } }));
                    return;
                }
                if (page < 0 || page >= pageCount)
                {
                    throw new HttpException(404, "Page not found.");
                }
                context.Response.ContentType = "image/png";
                byte[] png = pdf ? Tiff.CreateCustomMsgPNG(string.Format("Page {0} of {1}", page + 1, pageCount), false) : Tiff.ToPng(pages[page]);
                context.Response.OutputStream.Write(png, 0, png.Length);
            }
            finally
            {
                foreach (Bitmap bitmap in pages)
                {
                    bitmap.Dispose();
                }
            }
        }
    }
}
