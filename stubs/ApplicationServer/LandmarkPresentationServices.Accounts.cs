// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents:
// the web user and fraud alert calls.
using System;
using Landmark.Application.MainModule.WebUserManagementService;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.ServiceAgents
{
    internal sealed partial class LandmarkPresentationServices : IWebUserManagementService
    {
        WebUser IWebUserManagementService.GetById(long id)
        {
            return Store.GetById<WebUser>(id);
        }

        /// <summary>
        /// The e-mail is unique among web users, as the server's index keeps it.
        /// </summary>
        void IWebUserManagementService.Add(WebUser webUser)
        {
            if (Store.FirstOrDefault<WebUser>(x => SameText(x.Email, webUser.Email)) != null)
                throw new InvalidOperationException("Cannot insert duplicate key row in object 'WebUser' with unique index 'IX_WebUser_Email'.");
            Store.Add(webUser);
        }

        void IWebUserManagementService.Change(WebUser webUser)
        {
            webUser.ModifyDate = DateTime.Now;
            Store.Save(webUser);
        }

        /// <summary>
        /// The stored alert for the same e-mail and the same name (business or personal), or null.
        /// </summary>
        public FraudAlert GetMatchingFraudAlert(FraudAlert fraudAlert)
        {
            return Store.FirstOrDefault<FraudAlert>(x => x.Business == fraudAlert.Business && SameText(x.EMail, fraudAlert.EMail) && SameText(x.FullName, fraudAlert.FullName));
        }
    }
}
