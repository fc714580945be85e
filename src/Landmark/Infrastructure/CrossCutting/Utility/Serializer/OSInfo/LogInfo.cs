using System;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Infrastructure.CrossCutting.Utility.Serializer.OSInfo
{
    /// <summary>
    /// One entry of the application log kept by the application server (stored through
    /// Main&lt;LogInfo&gt;.Add).
    /// </summary>
    public class LogInfo : IObjectWithChangeTracker
    {
        public long Id { get; set; }

        public DateTime LogDate { get; set; }

        /// <summary>
        /// The id of the user the entry was written for.
        /// </summary>
        public long UserId { get; set; }

        /// <summary>
        /// "Error" for an exception, "Information" for a message.
        /// </summary>
        public string LogType { get; set; }

        /// <summary>
        /// Where the entry comes from; the site sets its own name and the computer name.
        /// </summary>
        public string LogSource { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// For an exception: its full text with inner exceptions and stack traces.
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// A new, unsaved error entry for an exception.
        /// </summary>
        public static LogInfo CreateNew(Exception exception, long userId)
        {
            return new LogInfo
            {
                LogDate = DateTime.Now,
                UserId = userId,
                LogType = "Error",
                Message = exception == null ? string.Empty : exception.Message,
                Details = exception == null ? string.Empty : exception.ToString()
            };
        }

        /// <summary>
        /// A new, unsaved information entry for a message.
        /// </summary>
        public static LogInfo CreateNew(string message, long userId)
        {
            return new LogInfo
            {
                LogDate = DateTime.Now,
                UserId = userId,
                LogType = "Information",
                Message = message ?? string.Empty,
                Details = string.Empty
            };
        }
    }
}
