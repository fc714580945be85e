namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// The size, in pixels, a page image is printed at.
    /// </summary>
    public class PrintImageSize
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
