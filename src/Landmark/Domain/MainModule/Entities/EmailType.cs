using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A mail template found by Code: subject, and the header, body and footer the message is
    /// built from (HTML when IsHtml).
    /// </summary>
    public class EmailType : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Subject { get; set; }
        public string Header { get; set; }
        public string Body { get; set; }
        public string Footer { get; set; }
        public bool? IsHtml { get; set; }
    }
}
