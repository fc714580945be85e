/*
 * Report contract with from and to dates and a collection of domain errors.
 */
namespace LandmarkWeb.Models
{
    using System;
    using System.Collections.Specialized;

    public interface IFromToReportModel : IBasicReportProperties, IBasicReportMethods
    {
        DateTime dateFrom { get; set; }
        DateTime dateTo { get; set; }

        StringCollection DomainErrors();
    }
}
