// Stand-in for Atalasoft.Imaging.WebControls.Capture.WebCaptureRequestHandler (Atalasoft
// DotImage web capture, which cannot be had): the HTTP handler base class behind
// WebCaptureHandler.ashx. It stores an uploaded file in UploadPath and hands it to
// ImportDocument, and answers the content-type lists the capture page asks for, as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace Atalasoft.Imaging.WebControls.Capture
{
    public class WebCaptureRequestHandler : IHttpHandler
    {
        /// <summary>
        /// Folder that uploaded files are stored in; by default the folder of the appSetting
        /// atala_uploadpath, or atala-capture-upload of the site when that is empty (the folder the
        /// site's eRecording submission reads scans from).
        /// </summary>
        public string UploadPath { get; set; }

        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// A POST with a file stores it (under its own file name) in UploadPath and imports it
        /// with the form's contentType, contentTypeDocumentClass and contentTypeDescription.
        /// Otherwise "action=contenttypes" lists the content types and
        /// "action=contenttypedescription&amp;contentType=..." the document classes of one.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            if (string.IsNullOrEmpty(UploadPath))
            {
                UploadPath = DefaultUploadPath(context);
            }

            HttpRequest request = context.Request;
            object result;
            if (request.HttpMethod == "POST" && request.Files.Count > 0)
            {
                HttpPostedFile file = request.Files[0];
                string fileName = Path.GetFileName(file.FileName ?? string.Empty);
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    throw new HttpException(400, "No file name was given.");
                }
                Directory.CreateDirectory(UploadPath);
                file.SaveAs(Path.Combine(UploadPath, fileName));
                result = ImportDocument(context, fileName, request.Form["contentType"],
                    request.Form["contentTypeDocumentClass"], request.Form["contentTypeDescription"]);
            }
            else
            {
                string action = (request["action"] ?? string.Empty).ToLowerInvariant();
                if (action == "contenttypes")
                {
                    result = GetContentTypeList(context);
                }
                else if (action == "contenttypedescription")
                {
                    result = GetContentTypeDescription(context, request["contentType"]);
                }
                else
                {
                    throw new HttpException(400, "Unknown capture request.");
                }
            }

            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(result));
        }

        internal static string DefaultUploadPath(HttpContext context)
        {
            string path = System.Web.Configuration.WebConfigurationManager.AppSettings["atala_uploadpath"];
            return string.IsNullOrEmpty(path) ? context.Server.MapPath("~/atala-capture-upload") : path;
        }

        /// <summary>
        /// The content types the capture page offers; none by default.
        /// </summary>
        protected virtual List<string> GetContentTypeList(HttpContext context)
        {
            return new List<string>();
        }

        /// <summary>
        /// The document classes of a content type; none by default.
        /// </summary>
        protected virtual List<Dictionary<string, string>> GetContentTypeDescription(HttpContext context, string contentType)
        {
            return new List<Dictionary<string, string>>();
        }

        /// <summary>
        /// Called after an upload is stored in UploadPath; by default the file stays there and
        /// its name is returned as the id.
        /// </summary>
        protected virtual Dictionary<string, string> ImportDocument(HttpContext context, string filename,
            string contentType, string contentTypeDocumentClass, string contentTypeDescription)
        {
            return new Dictionary<string, string>
            {
                { "success", "true" },
                { "id", filename },
                { "status", "Upload succeeded" }
            };
        }
    }
}
