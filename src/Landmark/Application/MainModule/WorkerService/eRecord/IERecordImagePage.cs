/*
 * Declares a page of a submitted document: its image bytes and image type.
 */
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;

namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    public interface IERecordImagePage
    {
        byte[] Image { get; set; }

        DocumentImageType ImageType { get; set; }
    }
}
