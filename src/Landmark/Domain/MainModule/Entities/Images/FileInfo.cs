namespace Landmark.Domain.MainModule.Entities.Images
{
    /// <summary>
    /// An image file of a document; Main.cs names it in an alias only (to keep System.IO.FileInfo
    /// out of the way), no member of it is used.
    /// </summary>
    public class FileInfo
    {
    }
}
