/*
 * Two void members shared by report models; the second takes a message string.
 */
namespace LandmarkWeb.Models
{
    public interface IBasicReportMethods
    {
        void CallFromAllPublicMethods();
        void InformationMessagesAsHtmlDiv(string msg);
    }
}
