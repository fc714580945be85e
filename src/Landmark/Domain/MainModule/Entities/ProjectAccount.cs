using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A POETA project account (project, task, award, expenditure, organization) that an order can be charged to.
    /// </summary>
    public class ProjectAccount : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public string Project { get; set; }
        public string Task { get; set; }
        public string Award { get; set; }
        public string Expenditure { get; set; }
        public string Organization { get; set; }
    }
}
