using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Fills the variables of a message template (an e-mail subject or body): {Name} in braces,
    /// case ignored. A variable the template names but the data does not have is left as it is.
    /// </summary>
    public static class Stamps
    {
        /// <summary>
        /// The delivery queue item's variables: {QueueComment}, {QueueCompleteDate}, {QueueOrderId}.
        /// </summary>
        public static string ReplaceQueueFields(string text, Queue item)
        {
            if (text == null || item == null)
                return text;
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            values["QueueComment"] = item.Comment;
            values["QueueCompleteDate"] = item.CompleteDate.HasValue ? item.CompleteDate.Value.ToString("MM/dd/yyyy") : string.Empty;
            values["QueueOrderId"] = item.OrderId.HasValue ? item.OrderId.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
            return Replace(text, values);
        }

        /// <summary>
        /// The order's and the document's variables: {OrderId}, {ContactName}, {Email}, {OrderTotal},
        /// {ClerkFileNumber}, {BookType}, {BookNumber}, {PageNumber}, {DocType}, {RecordDate},
        /// {PageCount}, and {Today}. The other arguments (settings, users, lookups, ...) are the
        /// context of the caller and add no variables.
        /// </summary>
        public static string ReplaceStampVariables(string text, Order order, Document document, object receipt, object payment,
            object settings, List<User> users, LookupListRetriever lookups, object user, object agent, object extra)
        {
            if (text == null)
                return text;
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            values["Today"] = DateTime.Today.ToString("MM/dd/yyyy");
            if (order != null)
            {
                values["OrderId"] = order.Id.ToString(CultureInfo.InvariantCulture);
                values["ContactName"] = order.ContactName;
                values["Email"] = order.Email;
                values["OrderTotal"] = order.TotalFees().ToString("C");
            }
            if (document != null)
            {
                values["ClerkFileNumber"] = document.ClerkFileNumber;
                values["BookType"] = document.BookType;
                values["BookNumber"] = document.BookNumber;
                values["PageNumber"] = document.PageNumber;
                values["DocType"] = document.TheDocTypeDescription;
                values["RecordDate"] = document.RecordDate.HasValue ? document.RecordDate.Value.ToString("MM/dd/yyyy") : string.Empty;
                values["PageCount"] = document.PageCount.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
            }
            return Replace(text, values);
        }

        private static string Replace(string text, Dictionary<string, string> values)
        {
            return Regex.Replace(text, @"\{([^{}]+)\}", m =>
            {
                string value;
                return values.TryGetValue(m.Groups[1].Value.Trim(), out value) ? (value ?? string.Empty) : m.Value;
            });
        }
    }
}
