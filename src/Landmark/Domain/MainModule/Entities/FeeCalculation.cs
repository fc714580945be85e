using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ExpressMath;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The fee rules. The site loads the tables (fees, the fees of each document type, payment
    /// types, settings, rates, jurisdictions) into the static properties before each use.
    ///
    /// A document fee is computed from its fee: with disbursements, each disbursement's formula is
    /// evaluated in order (variables in braces: the fee's own variables, {Quantity}, the document's
    /// properties such as {PageCount} or {NameCount}, a rate code, or an earlier disbursement's
    /// VariableName), kept within its minimum and maximum, and the disbursed parts are added up;
    /// without disbursements the amount is the fee's TotalAmount for each unit of the quantity.
    ///
    /// A receipt balance is the fees of its orders less its payments (failed card payments do not
    /// count). A positive balance is a shortage, a negative one an overage; the settings
    /// AllowShortages, MaxAllowedShortage, AllowMinShortages, MinAllowedShortage, MaxOverageAmount
    /// and MaxCashRefundFromCheck say which of them a post may accept.
    /// </summary>
    public static class FeeCalculation
    {
        public static List<Fee> Fees { get; set; }
        public static List<DocumentTypeFee> DocTypeFees { get; set; }
        public static List<PaymentType> PaymentTypes { get; set; }
        public static List<Setting> Settings { get; set; }
        public static List<Rate> Rates { get; set; }
        public static List<Jurisdiction> Jurisdictions { get; set; }
        public static List<JurisdictionRate> JurisdictionRates { get; set; }

        #region Document fees

        public static Fee GetFeeByProgramControl(string programControl)
        {
            return (Fees ?? new List<Fee>()).FirstOrDefault(x => x.Active == true && Same(x.ProgramControl, programControl));
        }

        /// <summary>
        /// Fills a document fee from its fee (description, program control). A fee with no FeeId,
        /// or one that is not in the table, keeps what it has and costs nothing.
        /// </summary>
        public static void CheckDocumentFee(DocumentFee documentFee)
        {
            if (documentFee == null)
                return;
            Fee fee = FindFee(documentFee.FeeId);
            if (fee == null)
                return;
            documentFee.Description = fee.Description;
            documentFee.ProgramControl = fee.ProgramControl;
        }

        /// <summary>
        /// Adds to the document each fee attached to the document type that it does not carry yet.
        /// </summary>
        public static void AddFeesAttachedToDocumentType(Document document, long documentTypeId)
        {
            foreach (DocumentTypeFee typeFee in FeesOfType(documentTypeId))
            {
                if (document.DocumentFees.Any(x => x.FeeId == typeFee.FeeId))
                    continue;
                DocumentFee documentFee = DocumentFee.CreateNew();
                documentFee.FeeId = typeFee.FeeId;
                documentFee.DocumentId = document.Id;
                documentFee.Document = document;
                CheckDocumentFee(documentFee);
                document.DocumentFees.Add(documentFee);
            }
        }

        /// <summary>
        /// A document that changes type loses the fees of its old type and gets those of the new
        /// one; its fees are then computed again.
        /// </summary>
        public static void DocumentTypeChanged(Order order, Document document, long oldDocumentTypeId, long newDocumentTypeId)
        {
            if (document == null)
                return;
            if (oldDocumentTypeId != newDocumentTypeId)
            {
                HashSet<long> oldFeeIds = new HashSet<long>(FeesOfType(oldDocumentTypeId).Select(x => x.FeeId));
                document.DocumentFees.RemoveAll(x => x.FeeId.HasValue && oldFeeIds.Contains(x.FeeId.Value));
            }
            document.DocumentTypeId = newDocumentTypeId;
            document.DocType = DocumentType.GetById(newDocumentTypeId) ?? document.DocType;
            if (order != null)
                document.Order = order;
            AddFeesAttachedToDocumentType(document, newDocumentTypeId);
            document.UpdateFees();
        }

        /// <summary>
        /// Computes the amount of one fee of the document (see the class summary).
        /// </summary>
        public static void CalculateFee(Document document, DocumentFee documentFee)
        {
            Fee fee = FindFee(documentFee.FeeId);
            if (fee == null)
            {
                documentFee.TotalAmount = 0m;
                return;
            }
            List<FeeDisbursement> parts = fee.FeeDisbursements ?? new List<FeeDisbursement>();
            if (parts.Count == 0)
            {
                documentFee.TotalAmount = Round(fee.TotalAmount * documentFee.Quantity);
                return;
            }

            Dictionary<string, decimal> computed = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            Func<string, decimal> variable = name => VariableValue(name, document, documentFee, computed);
            decimal total = 0m;
            foreach (FeeDisbursement part in parts.OrderBy(x => x.Sequence).ThenBy(x => x.Id))
            {
                decimal amount = string.IsNullOrWhiteSpace(part.FormulaFunction)
                    ? fee.TotalAmount * documentFee.Quantity
                    : new FormulaParser(part.FormulaFunction, variable).Evaluate();
                if (part.MaxAmount > 0 && amount > part.MaxAmount)
                    amount = part.MaxAmount;
                if (amount < part.MinAmount)
                    amount = part.MinAmount;
                amount = Round(amount);
                if (!string.IsNullOrWhiteSpace(part.VariableName))
                    computed[part.VariableName.Trim()] = amount;
                if (part.Disburse)
                    total += amount;
            }
            documentFee.TotalAmount = total;
        }

        private static decimal VariableValue(string name, Document document, DocumentFee documentFee, Dictionary<string, decimal> computed)
        {
            decimal value;
            if (computed.TryGetValue(name, out value))
                return value;
            if (documentFee.FeeVariables != null)
            {
                foreach (KeyValuePair<string, decimal> pair in documentFee.FeeVariables)
                {
                    if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                        return pair.Value;
                }
            }
            if (string.Equals(name, "Quantity", StringComparison.OrdinalIgnoreCase))
                return documentFee.Quantity;

            PropertyInfo property = typeof(Document).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                object raw = property.GetValue(document);
                if (raw is DateTime)
                    return decimal.Parse(((DateTime)raw).ToString("yyyyMMdd"), CultureInfo.InvariantCulture);
                if (raw is bool)
                    return (bool)raw ? 1m : 0m;
                if (raw is string)
                {
                    decimal.TryParse((string)raw, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
                    return value;
                }
                if (raw is IConvertible)
                    return Convert.ToDecimal(raw, CultureInfo.InvariantCulture);
                return 0m;
            }

            Rate rate = (Rates ?? new List<Rate>()).FirstOrDefault(x => Same(x.Code, name));
            if (rate != null)
            {
                Jurisdiction jurisdiction = (Jurisdictions ?? new List<Jurisdiction>()).FirstOrDefault(x => Same(x.Code, document.CityDistrict));
                JurisdictionRate local = jurisdiction == null ? null
                    : (JurisdictionRates ?? new List<JurisdictionRate>()).FirstOrDefault(x => x.JurisdictionId == jurisdiction.Id && x.RateId == rate.Id);
                return local != null ? local.Amount : rate.Amount;
            }
            return 0m;
        }

        private static Fee FindFee(long? feeId)
        {
            if (!feeId.HasValue)
                return null;
            return (Fees ?? new List<Fee>()).FirstOrDefault(x => x.Id == feeId.Value);
        }

        private static IEnumerable<DocumentTypeFee> FeesOfType(long documentTypeId)
        {
            return (DocTypeFees ?? new List<DocumentTypeFee>()).Where(x => x.DocumentTypeId == documentTypeId);
        }

        /// <summary>
        /// Rounds amount to the given decimals, breaking a tie by ExpressionEngine.RoundingRule
        /// (set at start-up from the FeeCalculationRoundingRule setting).
        /// </summary>
        private static decimal Round(decimal amount, int decimals = 2)
        {
            ExpressionEngine.RoundingTieBreakingRule rule = ExpressionEngine.RoundingRule;
            decimal scale = (decimal)Math.Pow(10, decimals);
            decimal scaled = amount * scale;
            if (Math.Abs(scaled - Math.Truncate(scaled)) != 0.5m || rule == ExpressionEngine.RoundingTieBreakingRule.AwayFromZero)
                return Math.Round(amount, decimals, MidpointRounding.AwayFromZero);
            switch (rule)
            {
                case ExpressionEngine.RoundingTieBreakingRule.ToEven:
                    return Math.Round(amount, decimals, MidpointRounding.ToEven);
                case ExpressionEngine.RoundingTieBreakingRule.Up:
                    return Math.Ceiling(scaled) / scale;
                case ExpressionEngine.RoundingTieBreakingRule.Down:
                    return Math.Floor(scaled) / scale;
                default:
                    return Math.Truncate(scaled) / scale;
            }
        }

        #endregion

        #region Receipts

        /// <summary>
        /// The fees of all the orders of the post.
        /// </summary>
        public static decimal TotalDue(ReceiptPostParams entity)
        {
            return (entity.Orders ?? new List<Order>()).Where(x => x != null).Sum(x => x.TotalFees());
        }

        /// <summary>
        /// The payments of the receipt, without the failed ones (status ERROR or DECLINED).
        /// </summary>
        public static decimal TotalPaid(ReceiptPostParams entity)
        {
            if (entity.Receipt == null || entity.Receipt.ReceiptPayments == null)
                return 0m;
            return entity.Receipt.ReceiptPayments
                .Where(x => !Same(x.Status, "ERROR") && !Same(x.Status, "DECLINED"))
                .Sum(x => x.PaymentAmount.GetValueOrDefault());
        }

        /// <summary>
        /// Gets a post ready: the fees are computed again, the payments are numbered in order and
        /// take the GL number of their payment type when they have none.
        /// </summary>
        public static void PrePost(ReceiptPostParams entity)
        {
            foreach (Order order in (entity.Orders ?? new List<Order>()).Where(x => x != null))
            {
                foreach (Document document in order.Documents)
                {
                    document.Order = order;
                    foreach (DocumentFee documentFee in document.DocumentFees)
                        CheckDocumentFee(documentFee);
                    document.UpdateFees();
                }
            }
            if (entity.Receipt == null)
                return;
            int seq = 0;
            foreach (ReceiptPayment payment in entity.Receipt.ReceiptPayments)
            {
                payment.Seq = ++seq;
                if (!payment.GLNumberId.HasValue)
                {
                    PaymentType type = (PaymentTypes ?? new List<PaymentType>()).FirstOrDefault(x => x.Id == payment.PaymentTypeId);
                    if (type != null)
                        payment.GLNumberId = type.GLNumberId;
                }
            }
        }

        public static bool IsOverage(ReceiptPostParams entity)
        {
            return entity.Balance() < 0m;
        }

        /// <summary>
        /// The overpayment is more than MaxOverageAmount.
        /// </summary>
        public static bool OverageAmountExceeded(ReceiptPostParams entity)
        {
            return IsOverage(entity) && -entity.Balance() > MaxOverageAmount();
        }

        /// <summary>
        /// An overage paid by check is refunded by check.
        /// </summary>
        public static bool IsCheckRefund(ReceiptPostParams entity)
        {
            return IsOverage(entity) && PaidWith(entity, "CHECK");
        }

        /// <summary>
        /// An overage is refunded in cash when it was paid in cash, or paid by check and not more
        /// than MaxCashRefundFromCheck. With fullCheck, the cash refund payment type must also exist.
        /// </summary>
        public static bool IsCashRefund(ReceiptPostParams entity, bool fullCheck)
        {
            if (!IsOverage(entity))
                return false;
            bool cash = PaidWith(entity, "CASH")
                || (PaidWith(entity, "CHECK") && -entity.Balance() <= MaxCashRefundFromCheck());
            if (cash && fullCheck)
                return !IsCashRefundPaymentMissing();
            return cash;
        }

        /// <summary>
        /// A shortage that the post may not accept: above MaxAllowedShortage (or any, when shortages
        /// are not allowed), unless small shortages are allowed and it is not above MinAllowedShortage.
        /// </summary>
        public static bool DoesOutofRangeShortageExist(ReceiptPostParams entity)
        {
            decimal shortage = entity.Balance();
            if (shortage <= 0m)
                return false;
            if (AreMinShortagesAllowed() && shortage <= MinAllowedShortage())
                return false;
            if (AreShortagesAllowed() && shortage <= MaxAllowedShortage())
                return false;
            return true;
        }

        public static bool AreShortagesAllowed()
        {
            return Retriever().GetPreference<bool>("AllowShortages");
        }

        public static bool AreMinShortagesAllowed()
        {
            return Retriever().GetPreference<bool>("AllowMinShortages");
        }

        public static decimal MaxAllowedShortage()
        {
            return Retriever().GetPreference<decimal>("MaxAllowedShortage");
        }

        public static decimal MinAllowedShortage()
        {
            return Retriever().GetPreference<decimal>("MinAllowedShortage");
        }

        public static decimal MaxOverageAmount()
        {
            return Retriever().GetPreference<decimal>("MaxOverageAmount");
        }

        public static decimal MaxCashRefundFromCheck()
        {
            return Retriever().GetPreference<decimal>("MaxCashRefundFromCheck");
        }

        /// <summary>
        /// An accepted shortage is booked as a payment of the SHORTAGE payment type.
        /// </summary>
        public static bool IsShortagePaymentMissing()
        {
            return !HasPaymentType("SHORTAGE");
        }

        /// <summary>
        /// A cash refund is booked as a payment of the CASHREFUND payment type.
        /// </summary>
        public static bool IsCashRefundPaymentMissing()
        {
            return !HasPaymentType("CASHREFUND");
        }

        /// <summary>
        /// A check refund is booked as the CHECKREFUND fee.
        /// </summary>
        public static bool IsCheckRefundFeeMissing()
        {
            return GetFeeByProgramControl("CHECKREFUND") == null;
        }

        /// <summary>
        /// Writing a refund check is charged with the CHECKREFUNDWRITING fee.
        /// </summary>
        public static bool IsCheckRefundWritingFeeMissing()
        {
            return GetFeeByProgramControl("CHECKREFUNDWRITING") == null;
        }

        /// <summary>
        /// An overage kept on the order is booked as the OVERPAYMENT fee.
        /// </summary>
        public static bool IsOverPaymentFeeMissing()
        {
            return GetFeeByProgramControl("OVERPAYMENT") == null;
        }

        /// <summary>
        /// A cash refund is booked as the CASHREFUND fee.
        /// </summary>
        public static bool IsCashRefundFeeMissing()
        {
            return GetFeeByProgramControl("CASHREFUND") == null;
        }

        private static bool PaidWith(ReceiptPostParams entity, string programControl)
        {
            if (entity.Receipt == null || entity.Receipt.ReceiptPayments == null)
                return false;
            List<PaymentType> types = PaymentTypes ?? new List<PaymentType>();
            return entity.Receipt.ReceiptPayments.Any(p => types.Any(t => t.Id == p.PaymentTypeId && Same(t.ProgramControl, programControl)));
        }

        private static bool HasPaymentType(string programControl)
        {
            return (PaymentTypes ?? new List<PaymentType>()).Any(x => x.Active == true && Same(x.ProgramControl, programControl));
        }

        private static Setting.Retriever Retriever()
        {
            return new Setting.Retriever(Settings);
        }

        #endregion

        private static bool Same(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Evaluates a fee formula: numbers, {variables}, + - * /, parentheses, comparisons
        /// (&lt; &lt;= &gt; &gt;= = == != &lt;&gt;, giving 1 or 0) and the functions min, max, round,
        /// ceiling, floor and if(condition, then, else).
        /// </summary>
        private class FormulaParser
        {
            private readonly string _text;
            private readonly Func<string, decimal> _variable;
            private int _pos;

            public FormulaParser(string text, Func<string, decimal> variable)
            {
                _text = text;
                _variable = variable;
            }

            public decimal Evaluate()
            {
                _pos = 0;
                decimal value = Comparison();
                SkipSpaces();
                if (_pos < _text.Length)
                    throw new FormatException("Unexpected '" + _text[_pos] + "' in fee formula: " + _text);
                return value;
            }

            private decimal Comparison()
            {
                decimal left = Sum();
                SkipSpaces();
                string[] operators = { "<=", ">=", "==", "!=", "<>", "<", ">", "=" };
                foreach (string op in operators)
                {
                    if (string.CompareOrdinal(_text, _pos, op, 0, op.Length) != 0)
                        continue;
                    _pos += op.Length;
                    decimal right = Sum();
                    bool result;
                    switch (op)
                    {
                        case "<=": result = left <= right; break;
                        case ">=": result = left >= right; break;
                        case "<": result = left < right; break;
                        case ">": result = left > right; break;
                        case "!=":
                        case "<>": result = left != right; break;
                        default: result = left == right; break;
                    }
                    return result ? 1m : 0m;
                }
                return left;
            }

            private decimal Sum()
            {
                decimal value = Product();
                while (true)
                {
                    SkipSpaces();
                    if (Accept('+'))
                        value += Product();
                    else if (Accept('-'))
                        value -= Product();
                    else
                        return value;
                }
            }

            private decimal Product()
            {
                decimal value = Unary();
                while (true)
                {
                    SkipSpaces();
                    if (Accept('*'))
                    {
                        value *= Unary();
                    }
                    else if (Accept('/'))
                    {
                        decimal divisor = Unary();
                        value = divisor == 0m ? 0m : value / divisor;
                    }
                    else
                    {
                        return value;
                    }
                }
            }

            private decimal Unary()
            {
                SkipSpaces();
                if (Accept('-'))
                    return -Unary();
                if (Accept('+'))
                    return Unary();
                return Primary();
            }

            private decimal Primary()
            {
                SkipSpaces();
                if (Accept('('))
                {
                    decimal value = Comparison();
                    Expect(')');
                    return value;
                }
                if (Accept('{'))
                {
                    int end = _text.IndexOf('}', _pos);
                    if (end < 0)
                        throw new FormatException("Missing '}' in fee formula: " + _text);
                    string name = _text.Substring(_pos, end - _pos).Trim();
                    _pos = end + 1;
                    return _variable(name);
                }
                if (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                {
                    int start = _pos;
                    while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                        _pos++;
                    return decimal.Parse(_text.Substring(start, _pos - start), CultureInfo.InvariantCulture);
                }
                if (_pos < _text.Length && char.IsLetter(_text[_pos]))
                {
                    int start = _pos;
                    while (_pos < _text.Length && char.IsLetter(_text[_pos]))
                        _pos++;
                    return Function(_text.Substring(start, _pos - start).ToLowerInvariant());
                }
                throw new FormatException("Unexpected end of fee formula: " + _text);
            }

            private decimal Function(string name)
            {
                Expect('(');
                List<decimal> args = new List<decimal>();
                SkipSpaces();
                if (!Accept(')'))
                {
                    do
                    {
                        args.Add(Comparison());
                        SkipSpaces();
                    }
                    while (Accept(','));
                    Expect(')');
                }
                switch (name)
                {
                    case "min":
                        return args.Min();
                    case "max":
                        return args.Max();
                    case "round":
                        return Round(args[0], args.Count > 1 ? (int)args[1] : 0);
                    case "ceiling":
                        return Math.Ceiling(args[0]);
                    case "floor":
                        return Math.Floor(args[0]);
                    case "if":
                        return args[0] != 0m ? args[1] : args[2];
                    default:
                        throw new FormatException("Unknown function '" + name + "' in fee formula: " + _text);
                }
            }

            private void SkipSpaces()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                    _pos++;
            }

            private bool Accept(char c)
            {
                SkipSpaces();
                if (_pos < _text.Length && _text[_pos] == c)
                {
                    _pos++;
                    return true;
                }
                return false;
            }

            private void Expect(char c)
            {
                if (!Accept(c))
                    throw new FormatException("Expected '" + c + "' in fee formula: " + _text);
            }
        }
    }
}
