namespace Landmark.Domain.MainModule.Entities.Images
{
    /// <summary>
    /// Constants of the image handling; Main.cs names it in an alias only, no member of it is used.
    /// </summary>
    public static class ImageConstants
    {
    }
}
