/*
 * A name on an eRecording submission, kept as one full-name string.
 */
namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    public class ERecordName : IERecordName
    {
        public string FullName { get; set; }
    }
}
