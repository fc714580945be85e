/*
 * Collects and checks the payer details for an escrow payment whose documents go out by email or
 * by postal mail. Both constructors start from Init's blank values. The second constructor can
 * also prefill contact and address fields from a web user, and it records an error when the order
 * id text does not parse to a nonzero integer. ValidateModelRange clears nvRangeErrors, trims the
 * text fields, adds one message for each rule that fails, and returns true only when no message
 * was added.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.ECommerce
{
    public class EscrowEmailUSPSModel : BasicReport
    {
        public EscrowEmailUSPSModel()
        {
            Init();
        }

        public EscrowEmailUSPSModel(Landmark.Domain.MainModule.Entities.WebUser webUser, string orderId)
        {
            Init();
            if (webUser != null)
            {
                LoadDefaultsFromWebUser(webUser);
            }

            // tmp stays 0 when orderId is null or not numeric, so null, "abc" and "0" all add the
            // error, while "-5" or "42" do not.
            int tmp = 0;
            if (orderId != null)
                int.TryParse(orderId, out tmp);

            if (tmp == 0)
            {
                nvRangeErrors.Add(string.Empty, "Invalid Order Id.");
            }
        }

        private void Init()
        {
            Amount = 0.00M;
            // Address1, Address2, City and State are not set here and stay null until
            // LoadDefaultsFromWebUser or model binding fills them.
            OrderID = FirstName = LastName = PhoneNumber = ZipCode = EmailAddress = EmailAddressConfirm = string.Empty;
        }

        /// <summary>
        /// The user's email goes into both email fields, so an unedited form passes the match check
        /// in ValidateModelRange.
        /// </summary>
        private void LoadDefaultsFromWebUser(Landmark.Domain.MainModule.Entities.WebUser webUser)
        {
            if (webUser != null)
            {
                FirstName = webUser.FirstName;
                LastName = webUser.LastName;
                PhoneNumber = webUser.PhoneNumber;
                Address1 = webUser.AddressLine1;
                Address2 = webUser.AddressLine2;
                City = webUser.City;
                State = webUser.State;
                ZipCode = webUser.ZipCode;
                EmailAddress = webUser.Email;               
                EmailAddressConfirm = webUser.Email;
                PhoneNumber = webUser.PhoneNumber;
            }
            else
            {
                nvRangeErrors.Add(string.Empty, "Active user is not a valid web user.");
            }
        }

        /// <summary>
        /// Each text field is passed through NullSafeTrim, so the string.Empty comparisons in
        /// ValidateModelRange see the trimmed values.
        /// </summary>
        private void TrimAll()
        {
            OrderID = OrderID.NullSafeTrim();
            FirstName = FirstName.NullSafeTrim();
            LastName = LastName.NullSafeTrim();
            Address1 = Address1.NullSafeTrim();
            Address2 = Address2.NullSafeTrim();
            City = City.NullSafeTrim();
            State = State.NullSafeTrim();
            PhoneNumber = PhoneNumber.NullSafeTrim();
            ZipCode = ZipCode.NullSafeTrim();
            EmailAddress = EmailAddress.NullSafeTrim();
            EmailAddressConfirm = EmailAddressConfirm.NullSafeTrim();
        }

        [Required]
        [Display(Name = "OrderID")]
        public string OrderID{ get; set; }

        [Required(ErrorMessage = "Amount")]
        [Display(Name = "Amount")]
        [DisplayFormat(DataFormatString = "{0:F2}", ApplyFormatInEditMode = true)]
        public decimal Amount { get; set; }

        /// <summary>
        /// The "C" format follows the current culture, and the dollar sign is then stripped; for
        /// example, 1234.5 under en-US gives "$1,234.50", which becomes "1,234.50".
        /// </summary>
        public string AmountGetString()
        {
            return this.Amount.ToString("C").Replace("$", string.Empty);
        }

        [Display(Name = "First Name")]        
        public string FirstName { get; set; }

        [Display(Name = "Last Name")]
        public string LastName { get; set; }

        [Display(Name = "Address Line 1")]
        public string Address1 { get; set; }

        [Display(Name = "Address Line 2")]
        public string Address2 { get; set; }

        [Display(Name = "City")]
        public string City { get; set; }

        [Display(Name = "State")]
        public string State { get; set; }

        [Display(Name = "Zip Code")]
        public string ZipCode { get; set; }

        [Display(Name = "Phone Number")]
        public string PhoneNumber { get; set; }

        [Display(Name = "Email Address  (Receipt Address)")]
        public string EmailAddress { get; set; }

        [Display(Name = "Confirm Email Address")]
        public string EmailAddressConfirm { get; set; }

        public bool ValidateModelRange(bool bUSPS)
        {
            nvRangeErrors.Clear();
            TrimAll();

            // An amount of exactly 0.01 is rejected here too; 0.02 is the smallest two-place
            // amount that passes.
            if (this.Amount <= 0.01M)
            {
                nvRangeErrors.Add(string.Empty, "Amount to pay must be greater than $0.00.");
            }

            if (!bUSPS && EmailAddress == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "For delivery of documents an Email Address is Required ");
            }
            else if (EmailAddress == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "Email Address is Required for receipt.");
            }

            // Empty email and confirmation fields are equal, so they reach the '@' test, and a
            // blank form reports both the required message and the invalid message.
            if (EmailAddress != EmailAddressConfirm)
            {
                nvRangeErrors.Add(string.Empty, "Email Address and Confirm Email Address must match.");
            }
            else if (!EmailAddress.Contains(@"@"))
            {
                nvRangeErrors.Add(string.Empty, "Email Address is invalid.");
            }

            if (PhoneNumber == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "Phone Number is Required.");
            }

            if (bUSPS)
            {
                if (FirstName == string.Empty)
                {
                    nvRangeErrors.Add(string.Empty, "First Name is Required.");
                }
                if (LastName == string.Empty)
                {
                    nvRangeErrors.Add(string.Empty, "Last Name is Required.");
                }
                if (Address1 == string.Empty)
                {
                    nvRangeErrors.Add(string.Empty, "Address1 is Required.");
                }
                if (City == string.Empty)
                {
                    nvRangeErrors.Add(string.Empty, "City is Required.");
                }
                if (ZipCode == string.Empty)
                {
                    nvRangeErrors.Add(string.Empty, "ZipCode is Required.");
                }
            }

            return nvRangeErrors.Count == 0;
        }

        /// <summary>
        /// Rounds to cents with midpoints away from zero; for example, 10.005 becomes 10.01 and
        /// -10.005 becomes -10.01.
        /// </summary>
        public decimal AmountPlusFee()
        {
            decimal f = this.Amount;
            f = Math.Round(f, 2, MidpointRounding.AwayFromZero);
            return f;
        }
    }
}
