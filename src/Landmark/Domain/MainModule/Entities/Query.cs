using System;
using System.Collections.Generic;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A report or extra search the site can run. QueryType names the engine ("ssrs", "crystal",
    /// "SEARCH"); ProgramControl is the code the site finds a query by.
    /// </summary>
    public class Query
    {
        public Query()
        {
            QueryParameters = new List<QueryParameter>();
        }

        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string ProgramControl { get; set; }
        public string QueryGroup { get; set; }
        public string QueryType { get; set; }
        public bool? ShowOnWeb { get; set; }
        public List<QueryParameter> QueryParameters { get; set; }

        /// <summary>
        /// The file extension of the report definition: "rdlc" for ssrs, "rpt" for crystal.
        /// </summary>
        public string GetReportExtension()
        {
            if (string.Equals((QueryType ?? string.Empty).Trim(), "crystal", StringComparison.OrdinalIgnoreCase))
                return "rpt";
            return "rdlc";
        }
    }
}
