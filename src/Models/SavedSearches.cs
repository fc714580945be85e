/*
 * Keeps a user's saved searches as one serialized list under the user preference key
 * "SavedSearches". GetSavedSearches reads and deserializes that list into a new instance, and
 * PutSavedSearches serializes the current list back over it.
 */
using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.Serializer;
using System.Collections.Generic;
using System.Web;

namespace LandmarkWeb.Models
{
    public class SavedSearches
    {
        public List<SavedSearch> SavedSearches_ { get; set; }

        /// <summary>
        /// Titles are compared exactly, with case, and SavedSearches_ must be non-null, as
        /// GetSavedSearches leaves it.
        /// </summary>
        public bool IsSearchAvailableToSave(string title)
        {
            SavedSearch search = SavedSearches_.Find(s => s.Title == title);
            return search == null;
        }

        public void PutSavedSearches()
        {
            string listAsString = Serializer.SerializeResponse(SavedSearches_, SavedSearches_.GetType());
            UserPreferenceHelper userPreferenceHelper = new UserPreferenceHelper();
            userPreferenceHelper.SaveUserPreference("SavedSearches", listAsString);
        }

        public SavedSearches GetSavedSearches()
        {
            SavedSearches retVal = new SavedSearches();

            UserPreferenceHelper userPreferenceHelper = new UserPreferenceHelper();
            string listAsString = userPreferenceHelper.GetUserPreference("SavedSearches");

            // When the preference read gives null, an empty list is used, so Find and a later save
            // have a list to work on.
            if (listAsString != null)
            {
                retVal.SavedSearches_ = Serializer.DeserializeResponse<List<SavedSearch>>(listAsString);
            }
            else
            {
                retVal.SavedSearches_ = new List<SavedSearch>();
            }

            return retVal;
        }
    }
}
