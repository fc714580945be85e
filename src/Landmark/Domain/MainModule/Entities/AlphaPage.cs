namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A scanned page of the alpha index: where its image is (ImageShare + ImagePath), the index
    /// text on it and the book, page, town, section, range and additions it covers.
    /// </summary>
    public class AlphaPage
    {
        public long Id { get; set; }
        public string ImagePath { get; set; }
        public string ImageShare { get; set; }
        public string IndexText { get; set; }
        public string NbAdditions { get; set; }
        public string NbBook { get; set; }
        public string NbPage { get; set; }
        public string NbRange { get; set; }
        public string NbSection { get; set; }
        public string NbTown { get; set; }
        public int? SequenceNumber { get; set; }
    }
}
