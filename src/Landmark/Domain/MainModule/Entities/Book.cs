using System;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A book (series of recordings) documents are recorded in, such as "OR" for official records.
    /// EarliestDateRepresented, when set, is the first recording date the web holds for it.
    /// </summary>
    public class Book : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        public DateTime? EarliestDateRepresented { get; set; }
    }
}
