namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// One page image of a recorded document (Document.DocumentImages / TransferFormImages).
    /// </summary>
    public class DocumentImage
    {
        public long Id { get; set; }

        public long DocumentId { get; set; }

        /// <summary>
        /// 1-based page number within its set of images.
        /// </summary>
        public int? ImageSequence { get; set; }

        /// <summary>
        /// A page removed from the document; hidden when deleted pages are hidden.
        /// </summary>
        public bool? Deleted { get; set; }

        /// <summary>
        /// The page carries signatures.
        /// </summary>
        public bool? SignaturePage { get; set; }

        /// <summary>
        /// The page carries the legal description.
        /// </summary>
        public bool? LegalPage { get; set; }

        /// <summary>
        /// A page kept from the web (not sold with the document).
        /// </summary>
        public bool? HideFromWeb { get; set; }
    }
}
