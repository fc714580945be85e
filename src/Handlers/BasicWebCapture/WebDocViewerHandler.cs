/*
 * Serves document viewer requests entirely through the inherited WebDocumentRequestHandler
 * behavior.
 */
using Atalasoft.Imaging.WebControls;

namespace LandmarkWeb.Handlers.BasicWebCapture
{
    public class WebDocViewerHandler : WebDocumentRequestHandler
    {
        public WebDocViewerHandler()
        {
            // Nothing to do here
        }
    }
}
