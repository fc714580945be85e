using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.WebUserManagementService
{
    /// <summary>
    /// Stores and reads the web users (public accounts).
    /// </summary>
    public interface IWebUserManagementService
    {
        WebUser GetById(long id);

        /// <summary>
        /// Stores a new web user and sets its Id; an e-mail that another web user has fails as a
        /// duplicate key.
        /// </summary>
        void Add(WebUser webUser);

        void Change(WebUser webUser);
    }
}
