namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    /// <summary>
    /// A link from a submitted document to a recorded one. The site submits none yet.
    /// </summary>
    public interface IERecordDocLink
    {
    }
}
