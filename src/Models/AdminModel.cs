/*
 * Builds an admin view from a list of users and marks the one whose Id equals the given connection
 * id as active. It also fills a list of text notes that report the web user's subscriber level and
 * the current site settings.
 */
using Landmark.Domain.MainModule.Entities;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace LandmarkWeb.Models
{
    public class AdminModel
    {
        public IEnumerable<User> Users { get; set; }

        public StringCollection miscNotes = new StringCollection();

        public AdminModel(IEnumerable<User> users, long userId, WebUser webUser)
        {
            Users = users;
            ConnectionID = userId;

            // A connection id of zero or less skips the lookup and leaves ActiveUser null.
            if (ConnectionID > 0)
            {
                // FirstOrDefault yields null when no user has that Id.
                ActiveUser = Users.FirstOrDefault(t => t.Id == ConnectionID);
                if (ActiveUser != null)
                foreach (UserRole ur in ActiveUser.UserRoles)
                {
                    Role r = ur.Role;
                }
            }

            ReminderNotes(webUser);
        }

        private void ReminderNotes(WebUser webUser)
        {
            // Clearing first limits the notes to the lines added by this call.
            miscNotes.Clear();

            if (null != webUser)
            {
                miscNotes.Add("Web User:");
                miscNotes.Add(string.Format("SubscriberLevel = [{0}]", webUser.SubscriberLevel));
                // The empty line separates the web user block from the settings block. A null web
                // user leaves that block out entirely.
                miscNotes.Add(string.Empty);
            }

            miscNotes.Add("Settings:");
            miscNotes.Add(string.Format("RestrictPrintingUntilAfterPurchase = [{0}]", Main.Instance().GetSettingValue.GetRestrictPrintingUntilAfterPurchase()));
            miscNotes.Add(string.Format("WebAllowDocumentPrinting = [{0}]", Main.Instance().GetSettingValue.GetWebAllowDocumentPrinting()));
            miscNotes.Add(string.Format("WebAllowDocumentViewButton = [{0}]", Main.Instance().GetSettingValue.GetWebAllowDocumentViewButton));
            miscNotes.Add(string.Format("ECommerce = [{0}]", Main.Instance().GetSettingValue.GetECommerce()));
            miscNotes.Add(string.Format("ShowWebLogon = [{0}]", Main.Instance().GetSettingValue.GetShowWebLogon()));
        }

        public User ActiveUser { get; set; }

        public long ConnectionID { get; set; }
    }
}
