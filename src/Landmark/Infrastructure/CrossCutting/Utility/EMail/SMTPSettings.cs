namespace Landmark.Infrastructure.CrossCutting.Utility.EMail
{
    /// <summary>
    /// Where and as whom the site sends mail; built from the site settings by
    /// Setting.Retriever.GetSMTPSettings(). An empty Host (or a Port of 0) leaves that value to
    /// the &lt;system.net&gt;&lt;mailSettings&gt; section of Web.config.
    /// </summary>
    public class SMTPSettings
    {
        public string Host { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Account for the SMTP server; when empty no credentials are sent.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool EnableSsl { get; set; }

        /// <summary>
        /// Sender address; when empty the "from" of Web.config's mailSettings is used.
        /// </summary>
        public string FromAddress { get; set; }

        public string FromName { get; set; }
    }
}
