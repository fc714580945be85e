/*
 * A miscellaneous search result row: a document id, a viewed flag, and a list of column values
 * turned into display text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;
namespace LandmarkWeb.Models
{
    public class MiscSearchResult : ISearchResult
    {
        public long DocumentId { get; set; }

        public bool Viewed { get; set; }
        public List<MiscSearchResultValue> Values { get; set; }
    }

    public class MiscSearchResultValue
    {
        public object Value { get; set; }

        /// <summary>
        /// A boxed DateTime prints as a short date in the current culture. Any other value goes
        /// through Convert.ToString, which gives empty text for null.
        /// </summary>
        public override string ToString()
        {
            if (Value is DateTime)
                return ((DateTime)Value).ToShortDateString();
            else
                return Convert.ToString(Value);
        }
    }
}
