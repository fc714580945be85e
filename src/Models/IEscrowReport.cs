/*
 * Date-range report contract that adds agent code and ID, plus updating parameters on a Query.
 */
namespace LandmarkWeb.Models
{
    using Landmark.Domain.MainModule.Entities;

    public interface IEscrowReport : IFromToReportModel, IBasicReportProperties, IBasicReportMethods
    {
        string agentCode { get; set; }
        string agentID { get; set; }

        void UpdateReportParameters(Query query);
    }
}
