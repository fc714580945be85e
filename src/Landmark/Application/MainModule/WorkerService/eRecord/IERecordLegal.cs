namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    /// <summary>
    /// A legal description of a submitted document. The site submits none yet.
    /// </summary>
    public interface IERecordLegal
    {
    }
}
