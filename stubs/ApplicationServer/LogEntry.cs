// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.
using System;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// A message logged through IGlobalService.LogMessage (table LogEntry).
    /// </summary>
    internal class LogEntry
    {
        public long Id { get; set; }

        public DateTime LogDate { get; set; }

        public string Source { get; set; }

        public string Message { get; set; }

        public string Category { get; set; }

        public string Severity { get; set; }
    }
}
