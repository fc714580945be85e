/*
 * Combines a registered web user with the account information of that user's agent. Loading by
 * user name fills the web user first, because its AgentId picks which agent record is loaded.
 */
using System;

namespace LandmarkWeb.Models
{
    public class AccountWebUserModel
    {
        public RegisterWebUserModel WebUserModel { get; set; }

        public AccountInformationModel AgentModel { get; set; }

        public AccountWebUserModel()
        {
        }

        public AccountWebUserModel(string userName)
        {
            WebUserModel = new RegisterWebUserModel();
            WebUserModel.LoadWebUser(userName);
            AgentModel = LoadAgentUser(WebUserModel.AgentId);
        }

        public AccountInformationModel LoadAgentUser(int agentId)
        {
            return new AccountInformationModel(new long?(Convert.ToInt32(agentId)));
        }
    }
}
