namespace LandmarkWeb.Models
{
    using System.IO;
    using Landmark.Domain.MainModule.Entities;

    /// <summary>
    /// Both methods return null instead of throwing when the parameters cannot produce a report.
    /// </summary>
    public interface IReportModel
    {
        /// <summary>
        /// If the report was run, it returns a stream object.  null is returned if the report could not be run with the supplied parameters.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        Stream GetReportStream(Query query);

        /// <summary>
        /// Gets the report as an array of bytes for download.  Returns null if the report could not be run using the supplied parameters.
        /// </summary>
        /// <returns></returns>
        byte[] GetReportBytes(Query query);
    }
}
