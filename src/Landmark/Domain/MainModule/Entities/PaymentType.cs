using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A way to pay (cash, check, escrow, credit card, POETA...). ProgramControl is the code the site
    /// looks payment types up by; OutsideCCFormula is the card fee ("3%" or a flat amount).
    /// </summary>
    public class PaymentType : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string ProgramControl { get; set; }
        public bool? Active { get; set; }
        public bool? AvailableForErecordWeb { get; set; }
        public long? GLNumberId { get; set; }
        public string OutsideCCFormula { get; set; }
    }
}
