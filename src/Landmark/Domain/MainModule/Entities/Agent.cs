using FENRIZA.Domain.Core.Entities;
using Landmark.ServiceAgents;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// An agent account (title company, law firm...) that web users can belong to. It may pay from
    /// an escrow balance down to MinAllowedEscrowBalance and may be allowed to submit eRecordings.
    /// </summary>
    public class Agent : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string AgentName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string WillCall { get; set; }
        public bool? Active { get; set; }
        public bool? CanEscrowPayment { get; set; }
        public decimal? EscrowBalance { get; set; }
        public decimal? MinAllowedEscrowBalance { get; set; }
        public bool AllowERecordSubmission { get; set; }

        public static Agent GetById(long id)
        {
            return ProxyLocator<Agent>.Service().GetById(id);
        }
    }
}
