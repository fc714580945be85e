namespace Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation
{
    /// <summary>
    /// How the user laid out a page image for printing: position, size, rotation in degrees and
    /// zoom factor (0 or 1 = as is). Passed to the order service when print pages are made.
    /// </summary>
    public class PrintImage
    {
        public PrintImageLocation Location { get; set; }

        public PrintImageSize Size { get; set; }

        public int Rotate { get; set; }

        public decimal Zoom { get; set; }
    }
}
