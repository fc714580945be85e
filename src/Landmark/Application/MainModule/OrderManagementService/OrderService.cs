using System;
using System.Globalization;

namespace Landmark.Application.MainModule.OrderManagementService
{
    public static class OrderService
    {
        /// <summary>
        /// Reads the outside credit card fee formula of a payment type. The formula is a
        /// comma-separated list: the first term is the default, a later "key=value" term
        /// replaces it when the key equals the card's first digit or the card name
        /// (case-insensitive). A value ending in "%" is a percentage of the amount, any
        /// other value a flat fee. "2.5%,4=3%,echeck=1.00" gives 3.00 on 100 for a card
        /// starting with 4, 1.00 for "echeck" and 2.50 for any other card.
        /// </summary>
        public static class CCFormula
        {
            /// <param name="useDefaultTerm">When false, only a matching "key=value" term
            /// counts and no match gives 0.</param>
            public static decimal CalculateFee(string formula, string cardFirstDigit, decimal amount, string cardName, bool useDefaultTerm)
            {
                if (string.IsNullOrWhiteSpace(formula))
                {
                    return 0M;
                }

                string[] terms = formula.Replace(" ", string.Empty).Replace("$", string.Empty).ToLowerInvariant().Split(',');
                string value = useDefaultTerm && terms[0].IndexOf('=') < 0 ? terms[0] : null;
                string digit = (cardFirstDigit ?? string.Empty).Trim().ToLowerInvariant();
                string name = (cardName ?? string.Empty).Trim().ToLowerInvariant();
                for (int i = 0; i < terms.Length; i++)
                {
                    string[] parts = terms[i].Split('=');
                    if (parts.Length == 2 && (parts[0] == digit || (name.Length > 0 && parts[0] == name)))
                    {
                        value = parts[1];
                    }
                }

                if (string.IsNullOrEmpty(value))
                {
                    return 0M;
                }

                bool percent = value.EndsWith("%");
                decimal number;
                if (!decimal.TryParse(value.TrimEnd('%'), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                {
                    return 0M;
                }

                decimal fee = percent ? amount * number / 100M : number;
                return Math.Round(fee, 2, MidpointRounding.AwayFromZero);
            }
        }
    }
}
