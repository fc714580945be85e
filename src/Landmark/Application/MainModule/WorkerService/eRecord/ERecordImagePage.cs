using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;

namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    /// <summary>
    /// One page image of a submitted document.
    /// </summary>
    public class ERecordImagePage : IERecordImagePage
    {
        public byte[] Image { get; set; }

        public DocumentImageType ImageType { get; set; }
    }
}
