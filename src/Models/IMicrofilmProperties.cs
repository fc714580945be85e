/*
 * Shape of one microfilm row: line number, id, document type, book, page and comments.
 */
namespace LandmarkWeb.Models
{
    public interface IMicrofilmProperties
    {
        int lineNumber { get; set; }
        string MicrofilmPropertiesId { get; set; }
        string docType { get; set; }
        string book { get; set; }
        string page { get; set; }
        string comments { get; set; }
    }
}
