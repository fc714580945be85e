using System;
using System.Collections.Generic;
using System.Linq;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A value a staff user saved for himself (saved searches and the like), by name.
    /// </summary>
    public class UserPreference
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public string PreferenceName { get; set; }
        public string PreferenceValue { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Reads a user's preferences by name (trimmed, case ignored).
        /// </summary>
        public class Retriever
        {
            private readonly List<UserPreference> _preferences;

            public Retriever(List<UserPreference> preferences)
            {
                _preferences = preferences ?? new List<UserPreference>();
            }

            /// <summary>
            /// The value of the named preference, or an empty string.
            /// </summary>
            public string GetPreference(string name)
            {
                UserPreference pref = _preferences.FirstOrDefault(p => p != null
                    && string.Equals((p.PreferenceName ?? string.Empty).Trim(), (name ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
                return pref == null || pref.PreferenceValue == null ? string.Empty : pref.PreferenceValue;
            }
        }
    }
}
