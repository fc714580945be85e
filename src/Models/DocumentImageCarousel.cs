/*
 * Describes one image slot in a document carousel: its document, page, index, page flags and image
 * kind.
 */
namespace LandmarkWeb.Models
{
    public class DocumentImageCarousel
    {
        public string index { get; set; }
        public string pageNum { get; set; }
        public string documentid { get; set; }
        public bool signaturePage { get; set; }
        public bool legalPage { get; set; }
        public string type { get; set; }//thumbnail, firstpage, carouselfirstpage
    }
}
