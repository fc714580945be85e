using System;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// How far an export of the records (ExportFormat "D", "L", "P"...) has been released: up to a
    /// date and a clerk file number; the site shows these as its verified-through dates.
    /// </summary>
    public class ExportFile : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string ExportFormat { get; set; }
        public string ExportFormatDesc { get; set; }
        public DateTime? ReleasedThroughDate { get; set; }
        public string ReleasedThroughCFN { get; set; }
    }
}
