using Atalasoft.Imaging.WebControls.Capture;
using System;
using System.Web;
using System.Collections.Generic;
using System.IO;

namespace LandmarkWeb.Handlers.BasicWebCapture
{
    /// <summary>
    /// Capture handler that offers a single "eRecordings" content type and copies imported files
    /// into a document store.
    /// </summary>
    public class WebCaptureHandler : WebCaptureRequestHandler
    {
        /// <summary>
        /// Subclasses can override this to control the list of content types
        /// that are displayed in the web capture request handler
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected override List<string> GetContentTypeList(HttpContext context)
        {
            return new List<string> { "eRecordings" };
        }

        /// <summary>
        /// Subclasses can override this to control the available document
        /// class item descriptions to be displayed for a given content 
        /// type.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        protected override List<Dictionary<string, string>> GetContentTypeDescription(HttpContext context, string contentType)
        {
            switch (contentType)
            {
                case "eRecordings":
                    // eRecordings offers only the "Orders" document class; any other content type
                    // uses the base handler's list.
                    return CreateDocumentClassDictionaryList(new string[] { "Orders" });
                default:
                    return base.GetContentTypeDescription(context, contentType);
            }
        }

        /// <summary>
        /// Return the contents of a list you want to be a dropdown of
        /// document classes used to populate the metadata on the 
        /// document.
        /// </summary>
        /// <param name="docList">Document class names</param>
        /// <returns></returns>
        private List<Dictionary<string, string>> CreateDocumentClassDictionaryList(string[] docList)
        {
            // Each class name becomes its own dictionary with a single "documentClass" entry.
            List<Dictionary<string, string>> dictionaryList = new List<Dictionary<string, string>>();
            foreach (string doc in docList)
            {
                Dictionary<string, string> dictionaryItem = new Dictionary<string, string>();
                dictionaryItem["documentClass"] = doc;
                dictionaryList.Add(dictionaryItem);
            }

            return dictionaryList;
        }

        /// <summary>
        /// Subclasses can override this to subclass the request handler to do
        /// other processes when documents are imported.
        /// </summary>
        /// <param name="context">HTTP context of current task</param>
        /// <param name="filename">Name of file imported</param>
        /// <param name="contentType">Content type selection</param>
        /// <param name="contentTypeDocumentClass">Document class selection</param>
        /// <param name="contentTypeDescription">Description of the document import</param>
        /// <returns></returns>
        protected override Dictionary<string, string> ImportDocument(HttpContext context, string filename,
            string contentType, string contentTypeDocumentClass, string contentTypeDescription)
        {
            // A fresh GUID names the stored copy, so uploads with the same file name do not
            // overwrite each other.
            var docId = Guid.NewGuid().ToString();

            // Specify the document store directory where you want to save the
            // uploaded images.
            string documentRoot = Path.Combine(HttpRuntime.AppDomainAppPath, System.Web.Configuration.WebConfigurationManager.AppSettings["atala_documentstore"]);
            string documentStore = Path.Combine(documentRoot, contentType);
            documentStore = Path.Combine(documentStore, contentTypeDocumentClass);

            // Create the path to our new file
            string docPath = Path.Combine(UploadPath, filename);

            // Both the destination and the source are resolved and must stay under their roots.
            // This stops content type, class or file name values containing ".." or rooted paths
            // from escaping either folder.
            if (!IsWithinFolder(documentRoot, Path.Combine(documentStore, docId + Path.GetExtension(filename))) ||
                !IsWithinFolder(UploadPath, docPath))
            {
                throw new ArgumentException("The document location is not valid.");
            }

            // If the document store directory doesn't exist, create it.
            if (!Directory.Exists(documentStore))
            {
                // Creation errors are swallowed here; if the folder still does not exist, the copy
                // below throws instead.
                try
                {
                    Directory.CreateDirectory(documentStore);
                }
                catch (Exception)
                {
                }
            }

            // Specify the full path of the upload
            documentStore = Path.Combine(documentStore, docId + Path.GetExtension(filename));

            // Copy the uploaded file to the document store directory and 
            // locate it according to the specified document class.
            File.Copy(docPath, documentStore);

            // The returned id is the GUID file name without its extension.
            return new Dictionary<string, string> {
              { "success", "true" },
              { "id", docId },
              { "status", "Import succeeded" }
            };
        }

        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // A trailing separator is appended so that a sibling such as C:\DocumentStore2 does
            // not pass as being inside C:\DocumentStore. An empty base resolves to the current
            // directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
