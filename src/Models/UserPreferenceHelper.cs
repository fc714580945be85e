/*
 * Reads and writes preferences of the logged-in user through the RightService of Main.Instance().
 * Reading loads all of that user's preferences and picks one by key through
 * UserPreference.Retriever. Both save overloads pass the key and value, with an optional category,
 * straight to the service.
 */
using Landmark.Domain.MainModule.Entities;
using System.Collections.Generic;
using System.Web;

namespace LandmarkWeb.Models
{
    public class UserPreferenceHelper
    {
        public string GetUserPreference(string key)
        {
            List<UserPreference> userPreferences = Main.Instance().RightService.GetLoggedInUserPreferences();
            UserPreference.Retriever userPreferenceRetriever = new UserPreference.Retriever(userPreferences);
            return userPreferenceRetriever.GetPreference(key);
        }

        public void SaveUserPreference(string key, string value)
        {
            Main.Instance().RightService.SaveUserPreference(key, value);
        }

        public void SaveUserPreference(string key, string value, string category)
        {
            Main.Instance().RightService.SaveUserPreference(key, value, category);
        }
    }
}
