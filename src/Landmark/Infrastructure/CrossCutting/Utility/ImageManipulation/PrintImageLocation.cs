namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// Where a page image is placed on the printed sheet, in pixels from the top left.
    /// </summary>
    public class PrintImageLocation
    {
        public int X { get; set; }

        public int Y { get; set; }
    }
}
