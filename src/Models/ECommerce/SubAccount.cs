/*
 * Holds one editable sub-account row (SubAccount) and a quantity-based maintenance model that
 * builds and saves the rows for a master WebUser. LoadSubAccounts clears the inherited
 * subAccountsExisting list and refills it with one row per stored WebUser whose MasterAccountId
 * equals the master's Id. It then pads the list with blank rows up to an allowed count.
 * AddUpdateSubAccounts walks the same list after the user edits it: it writes changes to existing
 * users, records messages in nvRangeErrors, creates new rows and finally refreshes paid-to-date
 * values for the master's sub-accounts.
 */
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Controllers;
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Web.Security;
using System.Data;

using System.Security.Cryptography;


using System.Web.Mvc;

namespace LandmarkWeb.Models.ECommerce
{
    public class SubAccount
    {
        /// <summary>
        /// Resets every property to a non-null default so each constructor starts from the same
        /// state and then overrides only what it receives; MonthsToPurchase defaults to the string
        /// "0" rather than empty.
        /// </summary>
        private void Init()
        {
            Active = false;
            ExistingAccount = false;
            Id = 0;

            Email = string.Empty;
            EmailOriginal = string.Empty;
            Password = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;
            PaidToDate = string.Empty;
            MonthsToPurchase = "0";

            HasPaidFeeForQuanityBasedSubscriptions = string.Empty;
        }


        public SubAccount()
        {
            Init();
        }

        /// <summary>
        /// Row for a months-based purchase; the fee flag is left empty.
        /// </summary>
        public SubAccount(string email, string MonthsToPurchase, string paidToDate)
        {
            Init();
            this.Email = email;
            this.MonthsToPurchase = MonthsToPurchase;
            this.PaidToDate = paidToDate;
            this.HasPaidFeeForQuanityBasedSubscriptions = string.Empty;
        }

        /// <summary>
        /// Row for a fee-based subscription; months and paid-to-date become empty rather than
        /// Init's "0" and empty defaults.
        /// </summary>
        public SubAccount(string email, string HasPaidFeeForQuanityBasedSubscriptions)
        {
            Init();
            this.Email = email;
            this.MonthsToPurchase = string.Empty;
            this.PaidToDate = string.Empty;
            this.HasPaidFeeForQuanityBasedSubscriptions = HasPaidFeeForQuanityBasedSubscriptions;
        }

        /// <summary>
        /// Row built from a stored user; Email and EmailOriginal start equal so a later edit to
        /// Email can still be matched to the stored user through EmailOriginal.
        /// </summary>
        public SubAccount(bool existingAccount, 
            long id, 
            string email, 
            string password,
            string fName,
            string lName,
            bool? active,
            DateTime? paidToDate,
            string HasPaidFeeForQuanityBasedSubscriptions)
        {
            Init();

            this.ExistingAccount = existingAccount;
            this.Id = id;
            // Convert.ToBoolean on a null nullable bool yields false, so an unknown active state
            // shows as inactive.
            this.Active = Convert.ToBoolean(active);
            this.EmailOriginal = email;
            this.Email = email;
            this.Password = password;
            this.FirstName = fName;
            this.LastName = lName;
            // A null date leaves PaidToDate as the empty string from Init; otherwise it holds the
            // date as a short date string in the current culture.
            if(paidToDate != null)
            {
                this.PaidToDate = Convert.ToDateTime(paidToDate).ToShortDateString();
            }
            this.HasPaidFeeForQuanityBasedSubscriptions = HasPaidFeeForQuanityBasedSubscriptions;
        }

        public bool ExistingAccount { get; set; }

        public long Id { get; set; }
        /// <summary>
        /// Lookup key used by AddUpdateSubAccounts to find the stored user even after Email has
        /// been edited.
        /// </summary>
        public string EmailOriginal { get; set; }
        public bool Active { get; set; }
        public string PaidToDate { get; set; }
        public string HasPaidFeeForQuanityBasedSubscriptions { get; set; }
        public string MonthsToPurchase { get; set; }
        [DataType(DataType.EmailAddress)]
        [Display(Name = "E-Mail:")]
        public string Email { get; set; }
        [DataType(DataType.Password)]
        [Display(Name = "Password:")]
        public string Password { get; set; }
        [Display(Name = "First Name:")]
        [StringLength(50, MinimumLength = 1)]
        public string FirstName { get; set; }
        [Display(Name = "Last Name:")]
        [StringLength(50, MinimumLength = 1)]
        public string LastName { get; set; }
    }

    public class SubAccountMaintenanceOnQuantityModel : SubAccountMaintenanceModel
    {
        public SubAccountMaintenanceOnQuantityModel()
        {
        }

        /// <summary>
        /// Range validation is skipped entirely for quantity-based maintenance.
        /// </summary>
        public override void ValidateModelRangeSubAccountDetails(WebUser parentWebUser)
        {
            return;
        }

        public override void LoadSubAccounts(WebUser parentWebUser, out string UserMessage)
        {
            UserMessage = String.Empty;
            subAccountsExisting.Clear();
            string licStatus = string.Empty;
            bool isSubAccountsSupported = true;
            // With no master the list stays empty and UserMessage stays empty.
            if (parentWebUser == null) { isSubAccountsSupported = false; return; }
            //  Determine if the master account is subscribed to receive any sub-accounts. 
            // get the subcription click access gate (right to view this image)

            int count = 0;
            // The limit first comes from the image-view gate for the master's subscription type;
            // the out flag tells whether that gate applies.
            bool isPurchaseClickGate = false;
            ShowViewThisImage show = ShowViewThisImage.GetShowViewThisImage(null);
            if (show != null)
            {
                count = show.MaxSubAccounts(parentWebUser.SubscriptionType, out isPurchaseClickGate);
            }

            // When the gate does not apply, the count is replaced by the global per-master
            // maximum, and under quantity-based subscriptions the bank value picks which setting
            // decides support: each of the two fixed values has its own setting, and any other
            // value uses the limited-bank setting.
            if (isPurchaseClickGate == false)
            {
                // not based onviewable image count
                count = Main.Instance().GetSettingValue.GetMaxSubAccountsPerMaster();

                if (Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities())
                {
                    if (parentWebUser.SubscriptionBank == 888888)
                    {
                        // Unlimited display corporate users that they may have sub-accounts
                        isSubAccountsSupported = Main.Instance().GetSettingValue.SubsriptionsAreBasedOnQuantitiesBankUnLimitedCorportateMayHaveSubAccounts();
                    }
                    else if (parentWebUser.SubscriptionBank == 999999)
                    {
                        // Unlimited display corporate users that they may have sub-accounts
                        isSubAccountsSupported = Main.Instance().GetSettingValue.SubsriptionsAreBasedOnQuantitiesBankUnLimitedMayHaveSubAccounts();
                    }
                    else
                    {
                        isSubAccountsSupported = Main.Instance().GetSettingValue.SubsriptionsAreBasedOnQuantitiesBankLimitedMayHaveSubAccounts();
                    }
                }
            }

            // Returning here after the earlier Clear leaves no rows at all, not even existing
            // ones.
            if (isSubAccountsSupported == false)
                return;   //   present no sub-accounts

            // Retrieve any existing accounts
            var subaccounts = Main<WebUser>.GetAll().Where(t => t.MasterAccountId == parentWebUser.Id).OrderBy(t=>t.Email).ToList();
            foreach (WebUser wu in subaccounts)
            {
                // A count below 1 marks each loaded user inactive in memory, so every row is shown
                // as inactive.
                if (count < 1) // subscription has been deactivated, deactivate all subaccounts
                    wu.Active = false;

                // Password is passed empty so that saving changes a password only when the user
                // types a new one.
                this.subAccountsExisting.Add(new SubAccount(true, wu.Id, wu.Email, string.Empty, wu.FirstName, wu.LastName, wu.Active, wu.PaidToDate, true.ToString()));
            }

            // Display allowed accounts. Some if any may be existing/read-only
            int blankCount = count - subAccountsExisting.Count;
            // Example: a count of 5 with 2 existing rows adds 3 blank rows, and a count of 100
            // with none existing adds only 50; a negative result adds none.
            blankCount = blankCount > 50 ? 50 : blankCount; // do not blast user with a long list of empty account records. 
            while (blankCount > 0)
            {
                blankCount--;
                // Blank rows have an empty EmailOriginal, so the update loop in
                // AddUpdateSubAccounts skips them.
                this.subAccountsExisting.Add(new SubAccount(false, 0, "", "", "", "", true,null,true.ToString()));
            }

            return;
        }
        public override bool AddUpdateSubAccounts(WebUser parentWebUser)
        {
            bool subAccountsChanged = false;

            // parentWebUser is dereferenced here, so it must not be null.
            string master = parentWebUser.Email;

            // Update this.subAccounts
            if (subAccountsExisting == null) return subAccountsChanged;

            // Existing accounts will have original user name, otherwise blank
            foreach (SubAccount su in subAccountsExisting.Where(m => m.EmailOriginal != cNewSubAccountText))
            {
                // Skip account(s) email not entered for display(s), but yet to be defined
                if (string.IsNullOrWhiteSpace(su.EmailOriginal)) continue;

                // A blanked email is restored from the original and an error is recorded, but the
                // row is still processed with the original address.
                if (string.IsNullOrWhiteSpace(su.Email))
                {
                    su.Email = su.EmailOriginal;    // copy in original email address
                    nvRangeErrors.Add(String.Empty, "Make an account inactive or change the email/password, but do not blank it out.");
                }

                // Ensure email is not master account's email
                if (String.Equals(master, su.Email, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The comparison ignores case under the current culture; a row matching the
                    // master is reported and not written.
                    nvRangeErrors.Add(String.Empty, "Master Account cannot be added as it's own sub-account.");
                }
                else
                {
                    // The only format check is the presence of '@'; a row that fails it is
                    // skipped.
                    if (su.Email.IndexOf('@') == -1)
                    {
                        nvRangeErrors.Add(String.Empty, su.Email + " is not a valid email address.");
                        continue;
                    }

                    WebUser w = Main.Instance().GetWebUserByEmail(su.EmailOriginal);
                    // The update applies only when the stored user belongs to this master, so a
                    // row cannot change another master's user.
                    if (w != null && w.MasterAccountId == parentWebUser.Id)
                    {
                        w.Active = su.Active;
                        w.Email = su.Email;  // in case changed
                        w.UserName = su.Email;  // in case changed
                        if (!string.IsNullOrWhiteSpace(su.Password))
                        {
                            w.ChangePassword(su.Password);   // in case changed
                        }
                        w.FirstName = su.FirstName == null ? string.Empty : su.FirstName;
                        w.LastName = su.LastName == null ? string.Empty : su.LastName;
                        w.Authenticated = true;  // prevent confirmation email
                        w.WantReceiptEmail = parentWebUser.WantReceiptEmail;
                        Main<WebUser>.Change(w);
                    }
                }

            }

            // Add any new (sub)accounts
            foreach (SubAccount su in subAccountsExisting)
            {
                // Only rows whose EmailOriginal is null and whose Email is not null are created;
                // rows with an empty-string EmailOriginal are not, and each created row sets the
                // return flag.
                if ((su.EmailOriginal == null) && (su.Email != null))   // old record so email not needed but for switch
                {
                    subAccountsChanged = true;
                    CreateSubAccounts(master, su);
                }
            }

            // Runs after every save, even when nothing was added, so paid-to-date values for this
            // master's sub-accounts are refreshed each time.
            LandmarkWeb.Controllers.SubscriberMaintenanceOnQuantityController.UpdatedPaidToDateOfSubAccounts(parentWebUser.Id);

            return subAccountsChanged;
        }
    }
}
