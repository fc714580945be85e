using System;
using System.Diagnostics;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The site's log: each message goes to System.Diagnostics.Trace with the time.
    /// </summary>
    public static class TraceLogging
    {
        public static void LogInfo(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message, "LandmarkWeb");
        }
    }
}
