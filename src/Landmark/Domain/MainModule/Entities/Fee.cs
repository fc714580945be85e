using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A fee of the fee table. With disbursements, the amount of a document fee comes from their
    /// formulas; without, it is TotalAmount for each unit of the document fee's quantity.
    /// </summary>
    public class Fee
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string ProgramControl { get; set; }
        public bool? Active { get; set; }
        public decimal TotalAmount { get; set; }
        public List<FeeDisbursement> FeeDisbursements { get; set; } = new List<FeeDisbursement>();
    }
}
