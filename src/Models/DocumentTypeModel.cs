/*
 * Data holder for a document type's id, name and category.
 */
namespace LandmarkWeb.Models
{
    public class DocumentTypeModel
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
    }
}
