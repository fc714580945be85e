using System;

namespace Landmark.Infrastructure.CrossCutting.Utility.Serializer.OSInfo
{
    /// <summary>
    /// Facts about the machine the site runs on, used to tag log entries.
    /// </summary>
    public static class OSVersionInfo
    {
        /// <summary>
        /// The NetBIOS name of this computer.
        /// </summary>
        public static string ComputerName()
        {
            return Environment.MachineName;
        }
    }
}
