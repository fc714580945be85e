/*
 * Declares the single full-name string each eRecording name carries.
 */
namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    public interface IERecordName
    {
        string FullName { get; set; }
    }
}
