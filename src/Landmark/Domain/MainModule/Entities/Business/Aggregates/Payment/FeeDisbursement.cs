using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment
{
    /// <summary>
    /// One part of a fee. FormulaFunction is an arithmetic formula over variables written in braces
    /// ({PageCount}, {Quantity}, a document field, or an earlier part's VariableName). The result,
    /// held within MinAmount and MaxAmount (when MaxAmount is above 0), is stored under VariableName;
    /// when Disburse is set it is part of the fee's amount.
    /// </summary>
    public class FeeDisbursement : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public long FeeId { get; set; }
        public int Sequence { get; set; }
        public string VariableName { get; set; }
        public string FormulaFunction { get; set; }
        public bool Disburse { get; set; }
        public decimal MinAmount { get; set; }
        public decimal MaxAmount { get; set; }
    }
}
