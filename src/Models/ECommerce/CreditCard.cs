/*
 * Holds simple payment-form models: a card with its type and name, a case-insensitive parser from
 * card-type text to the enum, and name/value pairs for expiry month or year and months-to-pay
 * lists.
 */
using System.ComponentModel.DataAnnotations;

namespace LandmarkWeb.Models.ECommerce
{
    public class CreditCard
    {
        public eCreditCardType CreditCardType { get; set; }

        public string Name { get; set; }

            /// <summary>
            /// Each member has an explicit value, so a stored or posted number keeps mapping to the
            /// same member whatever the declaration order.
            /// </summary>
            public enum eCreditCardType
            {
                NONE = 0,
                VISA = 4,
                MASTERCARD = 5,
                DISCOVER = 6,
                AMEX = 3,
                ECHECK = 7
            }

            /// <summary>
            /// Only exact names match after lowercasing, so padded or unknown text yields NONE, and
            /// null text throws at ToLower.
            /// </summary>
            public static eCreditCardType TextToEnum(string text)
            {
                eCreditCardType enumCC = eCreditCardType.NONE;

                text = text.ToLower();    // to make it more natural and handle different cases.
                if (text == "visa")
                    enumCC = eCreditCardType.VISA;
                else if (text == "mastercard")
                    enumCC = eCreditCardType.MASTERCARD;
                else if (text == "discover")
                    enumCC = eCreditCardType.DISCOVER;
                else if (text == "amex")
                    enumCC = eCreditCardType.AMEX;
                else if (text == "echeck")
                    enumCC = eCreditCardType.ECHECK;

                return enumCC;
            }
            
        }

    public class CreditCardExpMonthOrYear
    {
        public CreditCardExpMonthOrYear(string Name, string LstValue)
        {
            this.Name = Name;
            this.LstValue = LstValue;
        }
        public string Name { get; set; }
        public string LstValue { get; set; }
    }
    /// <summary>
    /// Adds no members and is only a separate type over the same name and value pair.
    /// </summary>
    public class CreditCardMonthsToPay: CreditCardExpMonthOrYear
    {
        public CreditCardMonthsToPay(string Name, string LstValue): base(Name,LstValue)
        {

        }

    }
}
