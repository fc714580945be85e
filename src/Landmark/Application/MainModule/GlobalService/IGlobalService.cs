/*
 * Declares global services: a database update step, a setting by key, the current date and time
 * (nullable), and message logging.
 */
using System;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.GlobalService
{
    public interface IGlobalService
    {
        void PerformDBUpdate();

        Setting GetSettingByKey(string key);

        DateTime? GetCurrentDateTime();

        void LogMessage(string source, string message, string category, string severity);
    }
}
