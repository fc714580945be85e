/*
 * Declares report queries: listing them, filling combo lists, and producing a report's data table
 * or file as bytes, with parameters optional.
 */
using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.QueryManagementService
{
    public interface IQueryManagementservice
    {
        List<Query> GetAllQueries();

        List<LookupListComboItem> GetComboListItems(string comboListValue);

        byte[] GetReportDataTable(Query query, List<QueryParameter> parameters = null);

        byte[] GetReportFile(Query query);
    }
}
