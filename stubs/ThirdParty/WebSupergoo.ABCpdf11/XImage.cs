// Stand-in for WebSupergoo.ABCpdf11.XImage (ABCpdf, a commercial PDF library that cannot be
// had): holds the image bytes (TIFF or another raster format) that Doc.AddImage places.
using System;

namespace WebSupergoo.ABCpdf11
{
    public class XImage : IDisposable
    {
        internal byte[] Data { get; private set; }

        public void SetData(byte[] data)
        {
            Data = data;
        }

        public void Dispose()
        {
            Data = null;
        }
    }
}
