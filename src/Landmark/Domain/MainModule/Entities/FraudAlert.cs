using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A property fraud alert sign-up: the person or business (and optionally parcel, address or
    /// legal description) to watch, and the e-mail to warn. LinkGuid identifies the sign-up in the
    /// links of the confirmation mails.
    /// </summary>
    public class FraudAlert : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public bool Business { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string EMail { get; set; }
        public string PhoneNumber { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string ParcelId { get; set; }
        public string LegalDescription { get; set; }
        public string Language { get; set; }
        public bool SubscribeEmail { get; set; }
        public string LinkGuid { get; set; }
        public long? ModifyByUserId { get; set; }
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// The link put into a mail; set just before the mail is built, not stored.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// The number of this sign-up in a mail that lists several; set just before the mail is
        /// built, not stored.
        /// </summary>
        public string ItemNumber { get; set; }

        /// <summary>
        /// What is watched, for the mails: the full name, then parcel id, address and legal
        /// description when given, separated by ", ".
        /// </summary>
        public string MonitorValues
        {
            get
            {
                var parts = new List<string> { FullName, ParcelId, Address1, LegalDescription };
                return string.Join(", ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
            }
        }

        public static FraudAlert CreateNew()
        {
            return new FraudAlert { FirstName = string.Empty, LastName = string.Empty, CreateDate = DateTime.Now };
        }

        public void AssignGUIDIfNeeded()
        {
            if (string.IsNullOrWhiteSpace(LinkGuid))
                LinkGuid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Fills a mail template: each "[Name]" (case ignored), Name being a property of this class,
        /// is replaced by the property's value, e.g. "[FullName]", "[Link]", "[MonitorValues]".
        /// </summary>
        public string ReplaceVars(string template)
        {
            if (string.IsNullOrEmpty(template))
                return string.Empty;
            string result = template;
            foreach (PropertyInfo p in typeof(FraudAlert).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = p.GetValue(this, null);
                result = ReplaceNoCase(result, "[" + p.Name + "]", value == null ? string.Empty : value.ToString());
            }
            return result;
        }

        private static string ReplaceNoCase(string text, string token, string value)
        {
            int index = text.IndexOf(token, StringComparison.OrdinalIgnoreCase);
            while (index >= 0)
            {
                text = text.Substring(0, index) + value + text.Substring(index + token.Length);
                index = text.IndexOf(token, index + value.Length, StringComparison.OrdinalIgnoreCase);
            }
            return text;
        }
    }
}
