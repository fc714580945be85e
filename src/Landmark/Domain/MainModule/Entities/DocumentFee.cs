using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A fee charged on a document: which fee of the fee table (FeeId), how many units (Quantity),
    /// the variables its formulas read, and the computed amount (TotalAmount).
    /// </summary>
    public class DocumentFee
    {
        public DocumentFee()
        {
            FeeVariables = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        }

        public long Id { get; set; }
        public long? DocumentId { get; set; }
        public long? FeeId { get; set; }
        public string Description { get; set; }
        public string ProgramControl { get; set; }
        public decimal Quantity { get; set; }
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// The amount of this fee that is paid out (charged to the buyer): the computed amount.
        /// </summary>
        [JsonIgnore]
        public decimal DisburseAmount
        {
            get { return TotalAmount; }
        }

        /// <summary>
        /// Values set for the fee's formula variables; they win over the document's own values.
        /// </summary>
        public Dictionary<string, decimal> FeeVariables { get; set; }

        [JsonIgnore]
        public Document Document { get; set; }

        public static DocumentFee CreateNew()
        {
            return new DocumentFee { Quantity = 1m };
        }

        /// <summary>
        /// Sets a formula variable of this fee. With keepValue unset the value is only a default:
        /// a variable already set is left as it is. With recalculate set, the fee is computed again
        /// at once (when it belongs to a document).
        /// </summary>
        public void ChangeFeeVariable(string variableName, decimal value, bool keepValue, bool recalculate)
        {
            if (string.IsNullOrWhiteSpace(variableName))
                return;
            if (FeeVariables == null)
                FeeVariables = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            string name = variableName.Trim();
            string existing = FeeVariables.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            if (existing == null || keepValue)
            {
                if (existing != null)
                    FeeVariables.Remove(existing);
                FeeVariables[name] = value;
            }
            if (recalculate && Document != null)
                FeeCalculation.CalculateFee(Document, this);
        }
    }
}
