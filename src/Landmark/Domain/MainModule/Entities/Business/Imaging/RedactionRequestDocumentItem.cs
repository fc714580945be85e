namespace Landmark.Domain.MainModule.Entities.Business.Imaging
{
    /// <summary>
    /// A file sent with a request to redact a document.
    /// </summary>
    public class RedactionRequestDocumentItem
    {
        public string FileName { get; set; }
        public byte[] File { get; set; }
    }
}
