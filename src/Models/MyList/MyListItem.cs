/*
 * Plain data holder pairing a document and its id with keyed value lists, its search result
 * values, and column, header and title strings; it has no behavior of its own.
 */
using LandmarkWeb.Models.Search;
using System.Collections.Generic;
using Document = Landmark.Domain.MainModule.Entities.Document;

namespace LandmarkWeb.Models.MyList
{
    public class MyListItem
    {
        public long DocumentId { get; set; }
        public Dictionary<string, List<string>> Data { get; set; }
        public string DocumentBookPage { get; set; }
        public Document Document { get; set; }
        public WebSearchResults Search { get; set; }

        public string[] Columns { get; set; }
        public string[] Header { get; set; }
        public string Title { get; set; }
    }
}
