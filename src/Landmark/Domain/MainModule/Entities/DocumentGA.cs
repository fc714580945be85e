namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Links an order to a document of another system (GA) that it pays for.
    /// </summary>
    public class DocumentGA
    {
        public long Id { get; set; }
        public long? OrderId { get; set; }
        public long? GADocumentId { get; set; }
    }
}
