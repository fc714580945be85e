// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.
using System.IO;
using System.Xml.Serialization;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// The site's connection to the application server: who is logged on and the
    /// connection-wide options. Its XML form is the file stubs/data/connection.xml.
    /// </summary>
    public class LandmarkConnection
    {
        public string FriendlyConnectionName { get; set; }

        /// <summary>
        /// An ImageRequestLocation name, e.g. "InternalWeb" or "ExternalWeb".
        /// </summary>
        public string DefaultLocation { get; set; }

        /// <summary>
        /// The user the site is logged on as while nobody has logged on.
        /// </summary>
        public long DefaultLoginUserID { get; set; }

        public string AllowAnonymousShoppingCart { get; set; }

        public string AllowAnonymousPrint { get; set; }

        public bool AllowAnonymousServiceRequest { get; set; }

        public string WebUsesGeorgiaTabels { get; set; }

        public bool HideLegalDisclaimer { get; set; }

        public bool HideShoppingCart { get; set; }

        public bool ForceHttps { get; set; }

        public bool ForceHttpsForAzure { get; set; }

        public string UserName { get; set; }

        [XmlIgnore]
        public string Password { get; set; }

        public long UserID { get; set; }

        public long WebUserID { get; set; }

        public bool LoginAttempResult { get; set; }

        public string LoginFailureReason { get; set; }

        public LandmarkConnection GetClone()
        {
            LandmarkConnection clone = FromXML(ToXML());
            clone.Password = Password;
            return clone;
        }

        public string ToXML()
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(LandmarkConnection)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        internal static LandmarkConnection FromXML(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (LandmarkConnection)new XmlSerializer(typeof(LandmarkConnection)).Deserialize(reader);
            }
        }
    }
}
