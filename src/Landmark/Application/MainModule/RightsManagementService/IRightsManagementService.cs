/*
 * Declares rights lookups: a named right for a user id, agent and user lists, a web user by
 * e-mail, book exclusion rights, and the logged-in user's preferences saved by key, optionally
 * with a category.
 */
using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.RightsManagementService
{
    public interface IRightsManagementService
    {
        bool DoesHavePermission(string rightName, long userId);

        List<Agent> GetAllAgents();

        List<User> GetAllUsers();

        List<User> GetAllUserRightsRole();

        WebUser GetByEMail(string email);

        List<Right> GetExclusionRightsForBooks();

        List<UserPreference> GetLoggedInUserPreferences();

        void SaveUserPreference(string key, string value);

        void SaveUserPreference(string key, string value, string category);
    }
}
