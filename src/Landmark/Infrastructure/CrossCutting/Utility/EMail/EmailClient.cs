/*
 * Builds one MailMessage from the arguments and hands it to an SmtpClient, merging two sources of
 * settings. Values from SMTPSettings are applied last, and only where they are given, so
 * Web.config's smtp section stays the default for sender, host, port and delivery method. The
 * message and the client are both disposed when the call ends. Disposing the message also disposes
 * the attachments that were added to it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using System.Web.Hosting;

namespace Landmark.Infrastructure.CrossCutting.Utility.EMail
{
    /// <summary>
    /// Sends one message with System.Net.Mail.SmtpClient. The client is made with its default
    /// constructor, so the &lt;system.net&gt;&lt;mailSettings&gt; of Web.config (delivery method,
    /// pickup directory, host, port, from) applies; the host, port, account and sender of the
    /// SMTPSettings override it where they are given. A pickup folder of Web.config is set on the
    /// client itself (Mono's client reads neither it nor a relative path), taken relative to the site.
    /// </summary>
    public static class EmailClient
    {
        public static void SendEmail(string toEmailAddress, string toName, string subject, string body, SMTPSettings settings, bool bodyIsHtml)
        {
            // Same as the full overload, with no attachments.
            SendEmail(toEmailAddress, toName, subject, body, null, settings, bodyIsHtml);
        }

        public static void SendEmail(string toEmailAddress, string toName, string subject, string body, Attachment[] attachments, SMTPSettings settings, bool bodyIsHtml)
        {
            using (var message = new MailMessage())
            {
                // The sender from the settings wins; a blank FromName gives a bare address. An
                // address MailAddress cannot parse makes it throw a FormatException before
                // anything is sent.
                if (settings != null && !string.IsNullOrWhiteSpace(settings.FromAddress))
                {
                    message.From = string.IsNullOrWhiteSpace(settings.FromName)
                        ? new MailAddress(settings.FromAddress.Trim())
                        : new MailAddress(settings.FromAddress.Trim(), settings.FromName.Trim());
                }

                // Several recipients may be given separated by ';' or ','.
                foreach (string address in (toEmailAddress ?? string.Empty).Split(';', ','))
                {
                    if (string.IsNullOrWhiteSpace(address))
                    {
                        continue;
                    }
                    // The single toName is given to every recipient in the list.
                    message.To.Add(string.IsNullOrWhiteSpace(toName)
                        ? new MailAddress(address.Trim())
                        : new MailAddress(address.Trim(), toName.Trim()));
                }

                message.Subject = subject ?? string.Empty;
                message.Body = body ?? string.Empty;
                message.IsBodyHtml = bodyIsHtml;
                message.SubjectEncoding = Encoding.UTF8;
                message.BodyEncoding = Encoding.UTF8;

                if (attachments != null)
                {
                    foreach (Attachment attachment in attachments)
                    {
                        if (attachment != null)
                        {
                            // The message now owns the attachments: disposing it at the end of the
                            // using also disposes them, so callers cannot reuse them after the
                            // send.
                            message.Attachments.Add(attachment);
                        }
                    }
                }

                var section = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
                // The "from" of Web.config is only a fallback, used when the settings gave no
                // sender.
                if (message.From == null && section != null && !string.IsNullOrWhiteSpace(section.From))
                {
                    message.From = new MailAddress(section.From);
                }

                using (var client = new SmtpClient())
                {
                    // Only the pickup folder from Web.config is set again on the client.
                    // Path.Combine returns a rooted folder unchanged and puts a relative one under
                    // the site's physical path, or under the app domain's base directory outside
                    // ASP.NET hosting. CreateDirectory makes a missing folder so the send does not
                    // fail on it.
                    if (section != null && section.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        string folder = section.SpecifiedPickupDirectory.PickupDirectoryLocation;
                        folder = Path.Combine(HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory, folder);
                        Directory.CreateDirectory(folder);
                        client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        client.PickupDirectoryLocation = Path.GetFullPath(folder);
                    }
                    // These overrides come after the delivery method is set, so a Host in the
                    // settings does not switch a pickup-folder setup back to network delivery.
                    if (settings != null)
                    {
                        if (!string.IsNullOrWhiteSpace(settings.Host))
                        {
                            client.Host = settings.Host.Trim();
                        }
                        if (settings.Port > 0)
                        {
                            client.Port = settings.Port;
                        }
                        if (!string.IsNullOrWhiteSpace(settings.UserName))
                        {
                            client.Credentials = new NetworkCredential(settings.UserName, settings.Password);
                        }
                        // EnableSsl can only be turned on here; false in the settings keeps the
                        // client's configured value.
                        if (settings.EnableSsl)
                        {
                            client.EnableSsl = true;
                        }
                    }
                    // If no recipient is left after the parsing above, SmtpClient.Send throws an
                    // InvalidOperationException.
                    client.Send(message);
                }
            }
        }
    }
}
