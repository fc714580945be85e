using System;
using System.Collections.Generic;
using System.Linq;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Reads the lookup lists by list name (trimmed, case ignored).
    /// </summary>
    public class LookupListRetriever
    {
        private readonly List<LookupList> _lookups;

        public LookupListRetriever(List<LookupList> lookups)
        {
            _lookups = lookups ?? new List<LookupList>();
        }

        /// <summary>
        /// All entries of the list, active or not.
        /// </summary>
        public List<LookupList> GetLookups(string listName)
        {
            return _lookups.Where(l => l != null && SameName(l.ListName, listName)).ToList();
        }

        public List<LookupList> GetActiveLookups(string listName)
        {
            return GetLookups(listName).Where(l => l.Active).ToList();
        }

        /// <summary>
        /// The active entries of every list whose name contains the text (case ignored).
        /// </summary>
        public List<LookupList> GetActiveLookupsLike(string text)
        {
            string part = (text ?? string.Empty).Trim();
            return _lookups.Where(l => l != null && l.Active
                && (l.ListName ?? string.Empty).IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>
        /// The texts of the list's active entries, for a drop-down.
        /// </summary>
        public List<string> GetComboItems(string listName)
        {
            return GetActiveLookups(listName).Select(l => l.ListValue).ToList();
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
