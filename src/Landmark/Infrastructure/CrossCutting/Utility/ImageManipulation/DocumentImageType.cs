namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// Which set of page images of a document is meant; the number is what the image calls of
    /// the order service take as imageType.
    /// </summary>
    public enum DocumentImageType
    {
        /// <summary>
        /// The recorded pages of the document.
        /// </summary>
        NormalImage = 0,

        /// <summary>
        /// The same pages as NormalImage, under the name the eRecording pages use.
        /// </summary>
        Regular = 0,

        /// <summary>
        /// The transfer form filed with the document.
        /// </summary>
        TransferForm = 1
    }
}
