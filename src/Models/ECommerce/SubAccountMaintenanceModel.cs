/*
 * Supports a page where a master web user manages its sub-account users and buys subscription
 * months for them. LoadSubAccounts fills subAccountsExisting from stored users whose
 * MasterAccountId is the master's Id, then pads it with blank rows. AddUpdateSubAccounts writes
 * grid edits back, creates new users through CreateSubAccounts, and rebuilds
 * subAccountsBuyingMonths. ValidateModelRangeSubAccountDetails then checks that list against the
 * master's paid-to date. GetTotalFees turns the requested months into an order total on
 * creditCardInformationModel. Problems are reported by adding messages to nvRangeErrors instead of
 * by throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.ECommerce
{
	public class SubAccountMaintenanceModel : BasicReport
	{
		/// <summary>
		/// Rows whose EmailOriginal equals this text are left out of the update pass in
		/// AddUpdateSubAccounts.
		/// </summary>
		public const string cNewSubAccountText = "Add new sub-account";

		/// <summary>
		/// Grid rows shown to the user; validation and save steps edit these rows in place, for
		/// example by normalizing or clamping MonthsToPurchase.
		/// </summary>
		public List<SubAccount> subAccountsExisting { get; set; }
        public CreditCardInformationModel creditCardInformationModel { get; set; }

        /// <summary>
        /// Rebuilt by AddUpdateSubAccounts with only rows that request more than zero months;
        /// ValidateModelRangeSubAccountDetails reads it.
        /// </summary>
        public List<SubAccount> subAccountsBuyingMonths { get; set; }
		/// <summary>
		/// Whole months left on the master's subscription, rounded up at 26 or more leftover days,
		/// or -1 once the master has expired.
		/// </summary>
		public int MasterAccountMonthBalance { get; set; }
		public bool MasterAccountWantReceiptEmail { get; set; }

		public SubAccountMaintenanceModel() : base()
		{
			subAccountsExisting = new List<SubAccount>();
			subAccountsBuyingMonths = new List<SubAccount>();

			// The e-check flag is set on the CreditCardInformationModel type from the site
			// setting, before the instance below is built.
			CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();

            creditCardInformationModel = new CreditCardInformationModel();
            creditCardInformationModel.CreditCardSelectedExpMonth = "_Select_";
            creditCardInformationModel.CreditCardSelectedExpYear = "_Select_";

            MasterAccountMonthBalance = 0;
			MasterAccountWantReceiptEmail = false;
		}

		/// <summary>
		/// Starts from an empty list, so a null parent leaves subAccountsExisting empty and
		/// UserMessage empty; otherwise the month balance is computed first and may add an expiry
		/// error.
		/// </summary>
		public virtual void LoadSubAccounts(WebUser parentWebUser, out string UserMessage)
		{
			UserMessage = string.Empty;
			subAccountsExisting.Clear();

			if (parentWebUser != null)
			{
				GetMaxMonthsThatCanBePurchased(parentWebUser);

				List<WebUser> subAccounts = Main<WebUser>.GetAll().Where(t => t.MasterAccountId == parentWebUser.Id).ToList();

				foreach (WebUser subAccount in subAccounts)
				{
					// Existing users become rows flagged true with their stored Id, email, name,
					// active flag and paid-to date, and a blank password.
					subAccountsExisting.Add(new SubAccount(true, subAccount.Id, subAccount.Email, string.Empty, subAccount.FirstName, subAccount.LastName, subAccount.Active, subAccount.PaidToDate, false.ToString()));
				}

				//fill up to max with empty subAccount
				while (subAccountsExisting.Count < Main.Instance().GetSettingValue.GetMaxSubAccountsPerMaster())
				{
					// Padding rows have Id 0, are active and have no paid-to date; when the
					// setting is already at or below the existing count, nothing is added and
					// nothing is removed.
					subAccountsExisting.Add(new SubAccount(false, 0, "", "", "", "", true, null, false.ToString()));
				}
			}
		}

		/// <summary>
		/// Measures from now to the master's paid-to date. For example, a span of 1 year, 2 months
		/// and 27 days gives 12 + 2 = 14, plus 1 for the extra days, so 15.
		/// </summary>
		private void GetMaxMonthsThatCanBePurchased(WebUser parentWebUser)
		{
			//special way to calc difference in months because of 28 to 31 days in some months.
			DateTime paidToDate = Convert.ToDateTime(parentWebUser.PaidToDate);
			DateTimeSpan difference = DateTimeSpan.CompareDates(paidToDate, DateTime.Now);
			MasterAccountMonthBalance = difference.Years * 12 + difference.Months;

			//if 26 days left make it 1 month left
			if (difference.Days > 25)
				MasterAccountMonthBalance += 1;

			// An expired master gets an error and a balance of -1, whatever the span above
			// produced.
			if (paidToDate < DateTime.Now)
			{
				nvRangeErrors.Add(string.Empty, string.Format("{0} expired {1}.",
										parentWebUser.Email,
										Convert.ToDateTime(parentWebUser.PaidToDate).ToShortDateString()));
				MasterAccountMonthBalance = -1;
			}
		}

		/// <summary>
		/// Gets the max months that can be purchased and shows error if purchase exceeds that.
		/// </summary>
		/// <param name="parentWebUser"></param>
		public virtual void ValidateModelRangeSubAccountDetails(WebUser parentWebUser)
		{
			// Recomputes the master balance, which also adds the expiry error when the master has
			// lapsed.
			GetMaxMonthsThatCanBePurchased(parentWebUser);

			foreach (SubAccount subAccountPurchase in subAccountsBuyingMonths)
			{
				int moReq;
				// Text that is not a number becomes 0 and is written back as "0".
				int.TryParse(subAccountPurchase.MonthsToPurchase, out moReq);
				subAccountPurchase.MonthsToPurchase = moReq.ToString();

				string paidToDate = subAccountPurchase.PaidToDate;
				// Months are counted from the later of the sub-account's own paid-to date and now,
				// so a lapsed or never-paid sub-account starts today.
				if (string.IsNullOrWhiteSpace(paidToDate))
					paidToDate = DateTime.Now.ToShortDateString();

				DateTime basePaidToDate = Convert.ToDateTime(paidToDate);
				if (basePaidToDate < DateTime.Now)
					basePaidToDate = DateTime.Now;

				DateTime masterPaidToDate = Convert.ToDateTime(parentWebUser.PaidToDate);
				// Uses a stricter rounding than GetMaxMonthsThatCanBePurchased: more than 26
				// leftover days, not more than 25. A span of 2 months and 27 days gives moMax 3.
				DateTimeSpan difference = DateTimeSpan.CompareDates(basePaidToDate, masterPaidToDate);

				//subtract the time from the requested amount.
				int moMax = difference.Years * 12 + difference.Months;

				//if 26 days left make it 1 month left, because they need at least 1 full month.
				if (difference.Days > 26)
					moMax++;

				// Too many months adds an error and clamps MonthsToPurchase on the matching grid
				// rows, matched by email; the entry in subAccountsBuyingMonths keeps the requested
				// value.
				if (moReq > moMax)
				{
					//error, they will expire after the account.
					nvRangeErrors.Add(string.Empty, string.Format("Changed {0}.  Master Account expires in {1} months.  {2} months may not be purchased.  ", subAccountPurchase.Email, moMax, moReq));
					foreach (SubAccount sa in subAccountsExisting.Where(m => m.Email == subAccountPurchase.Email))
					{
						sa.MonthsToPurchase = moMax.ToString();
					}
				}
				else
				{
					// Even within the count, the end date may not pass the master's paid-to date
					// by more than 12 hours. This catches the month added by rounding up: with
					// moMax 3 from 2 months and 27 days, buying 3 months still ends a few days
					// late.
					if (basePaidToDate.AddMonths(moReq) > masterPaidToDate.AddHours(12))
					{
						nvRangeErrors.Add(string.Empty, "Error:  Sub accounts can't extend past the expiration date of the master.");
					}
				}
			}
		}

		/// <summary>
		/// Only the button values "paycreditcart" and "payescrow" trigger checks; any other value
		/// does nothing.
		/// </summary>
		public void ValidateModelRangeCreditCardOrECheckDetails(FormCollection form, string buttonClicked, long userId)
		{
            if (buttonClicked == "paycreditcart")
                CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, string.Empty);

            if (buttonClicked == "payescrow")
            {
                bool canPayWithEscrow;
                decimal escrowBalance;
                decimal totalFees;
                decimal escrowBalanceAfterPayment;
                // userId is cast to int for the escrow check, and its error is added to
                // creditCardInformationModel.nvRangeErrors, not to this model's list.
                CartCheckOutModel.CanPayWithEscrow((int)userId, out canPayWithEscrow, out escrowBalance, out escrowBalanceAfterPayment, out totalFees);

                if (!canPayWithEscrow)
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, string.Format("Error: Escrow balance after payment {0}. ", escrowBalanceAfterPayment.ToString("C")));
            }
		}

		/// <summary>
		/// Runs three passes over the grid: update saved rows, create new ones, then build the
		/// purchase list. Returns true when any row was sent to CreateSubAccounts, even if that
		/// creation then failed.
		/// </summary>
		public virtual bool AddUpdateSubAccounts(WebUser parentWebUser)
		{
			bool saNeedsPurchase = false;
			string masterAccounntEmail = parentWebUser.Email;

			foreach (SubAccount subAccountGridInfo in
				subAccountsExisting.Where(m => m.EmailOriginal != cNewSubAccountText))
			{
				// Rows with no original email were never saved, so the update pass has nothing to
				// change for them.
				if (string.IsNullOrWhiteSpace(subAccountGridInfo.EmailOriginal))
				{
					//ignore this row because there is nothing to do.
				}
				else
				{
					//if subaccount is blanked out but there is an existing account in db, show them an error
					if (string.IsNullOrWhiteSpace(subAccountGridInfo.Email))
					{
						//Error must always have an email
						subAccountGridInfo.Email = subAccountGridInfo.EmailOriginal;
						nvRangeErrors.Add(string.Empty, "Make an account inactive or change the email/password, but do not blank it out.");
					}

					//if the master = sa, show an error
					if (string.Equals(masterAccounntEmail, subAccountGridInfo.Email, StringComparison.CurrentCultureIgnoreCase))
					{
						nvRangeErrors.Add(string.Empty, "Master Account cannot be added as it's own sub-account.");
					}
					else
					{
						int monthsToPurchase;
						int.TryParse(subAccountGridInfo.MonthsToPurchase, out monthsToPurchase);
						subAccountGridInfo.MonthsToPurchase = monthsToPurchase.ToString();

						//if the account is inactive and months to purchase is greater than 0 show error
						if (subAccountGridInfo.Active == false && monthsToPurchase != 0)
						{
							nvRangeErrors.Add(string.Empty, subAccountGridInfo.Email + " must be active for subscription purchase.");
						}
						else
						{
							//simple email address check
							if (subAccountGridInfo.Email.IndexOf('@') == -1)
							{
								nvRangeErrors.Add(string.Empty, subAccountGridInfo.Email + " is not a valid email address.");
							}

							//update existing account
							WebUser subAccountWebUser = Main.Instance().GetWebUserByEmail(subAccountGridInfo.EmailOriginal);
							if (subAccountWebUser != null && subAccountGridInfo.Email.IndexOf('@') != -1)
							{
								subAccountWebUser.Active = subAccountGridInfo.Active;
								subAccountWebUser.Email = subAccountGridInfo.Email;
								subAccountWebUser.UserName = subAccountGridInfo.Email;
								if (!string.IsNullOrWhiteSpace(subAccountGridInfo.Password))
								{
									subAccountWebUser.ChangePassword(subAccountGridInfo.Password);
								}
								subAccountWebUser.FirstName = subAccountGridInfo.FirstName == null ? string.Empty : subAccountGridInfo.FirstName;
								subAccountWebUser.LastName = subAccountGridInfo.LastName == null ? string.Empty : subAccountGridInfo.LastName;
								// Saved sub-accounts are marked authenticated and take the
								// master's receipt-email choice.
								subAccountWebUser.Authenticated = true;
								subAccountWebUser.WantReceiptEmail = parentWebUser.WantReceiptEmail;
								Main<WebUser>.Change(subAccountWebUser);
							}
						}
					}
				}
			}

			//create sub accounts
			subAccountsBuyingMonths.Clear();
			foreach (SubAccount subAccountGridInfo in subAccountsExisting)
			{
				// Only rows with a null original email and a non-null email count as new.
				if (subAccountGridInfo.EmailOriginal == null && subAccountGridInfo.Email != null)
				{
					saNeedsPurchase = true;
					CreateSubAccounts(masterAccounntEmail, subAccountGridInfo);
				}
			}

			//Make this list for purchasing subscription
			int intMonthsToPurchase;
			foreach (SubAccount subAccountGridInfo in subAccountsExisting)
			{
				// Rows with an empty months value are skipped; other values are normalized, and
				// only positive ones are added with email, months and paid-to date.
				if (subAccountGridInfo.Email != null && subAccountGridInfo.MonthsToPurchase != string.Empty)
				{
					intMonthsToPurchase = 0;
					int.TryParse(subAccountGridInfo.MonthsToPurchase, out intMonthsToPurchase);
					subAccountGridInfo.MonthsToPurchase = intMonthsToPurchase.ToString();
					if (intMonthsToPurchase > 0)
					{
						subAccountsBuyingMonths.Add(new SubAccount(subAccountGridInfo.Email, subAccountGridInfo.MonthsToPurchase, subAccountGridInfo.PaidToDate));
					}
				}
			}

			return saNeedsPurchase;
		}

		/// <summary>
		/// When a user with this email already exists, it is linked to the master instead of being
		/// created. Otherwise a new active user is built, with a random 32-hex-digit password if
		/// none was typed, and given the master's address, company, agent and subscriber level.
		/// </summary>
		protected void CreateSubAccounts(string MasterAccountEmail, SubAccount subAccountGridInfo)
		{
			try
			{
				WebUser masterWebUser = Main.Instance().GetWebUserByEmail(MasterAccountEmail);
				WebUser subAccountWebUser = Main.Instance().GetWebUserByEmail(subAccountGridInfo.Email);

				//Account already exists but old account was deleted
				if (subAccountWebUser != default(WebUser))
				{
					subAccountWebUser.Authenticated = true;
					subAccountWebUser.MasterAccountId = masterWebUser.Id;
					subAccountWebUser.ModifyByUserId = masterWebUser.Id;
					Main<WebUser>.Change(subAccountWebUser);
				}
				else
				{
					//create
					subAccountWebUser = WebUser.CreateNew();
					subAccountWebUser.Active = true;
					subAccountWebUser.Email = subAccountGridInfo.Email;
					if (string.IsNullOrWhiteSpace(subAccountGridInfo.Password))
						subAccountGridInfo.Password = Guid.NewGuid().ToString("N");
					subAccountWebUser.ChangePassword(subAccountGridInfo.Password);

					// The row now counts as saved, so later passes treat it as an existing
					// account.
					subAccountGridInfo.EmailOriginal = subAccountGridInfo.Email;
					subAccountGridInfo.Active = true;

					subAccountWebUser.UserName = subAccountGridInfo.Email;
					subAccountWebUser.LastName = subAccountGridInfo.LastName == null ? "No Last Name" : subAccountGridInfo.LastName;
					subAccountWebUser.FirstName = subAccountGridInfo.FirstName == null ? "No Frist Name" : subAccountGridInfo.FirstName;
					// The user is added with its login and name first; the fields copied from the
					// master after this are written by the Change call at the end.
					Main<WebUser>.Add(subAccountWebUser);

					subAccountWebUser.PhoneNumber = masterWebUser.PhoneNumber;

					//somea additional for sub accounts
					subAccountWebUser.Authenticated = true;
					subAccountWebUser.MasterAccountId = masterWebUser.Id;
					subAccountWebUser.LoginCount = 0;
					subAccountWebUser.CreateByUserId = masterWebUser.Id;
					subAccountWebUser.ModifyByUserId = masterWebUser.Id;
					subAccountWebUser.AddressLine1 = masterWebUser.AddressLine1;
					subAccountWebUser.AddressLine2 = masterWebUser.AddressLine2;
					subAccountWebUser.City = masterWebUser.City;
					subAccountWebUser.State = masterWebUser.State;
					subAccountWebUser.ZipCode = masterWebUser.ZipCode;
					subAccountWebUser.Website = masterWebUser.Website;
					subAccountWebUser.IsTermsOfUseAgreed = masterWebUser.IsTermsOfUseAgreed;
					subAccountWebUser.AgentId = masterWebUser.AgentId;
					subAccountWebUser.Country = masterWebUser.Country;
					subAccountWebUser.SubscriberLevel = masterWebUser.SubscriberLevel;
					subAccountWebUser.CompanyName = masterWebUser.CompanyName;

					subAccountWebUser.CreateDate = DateTime.Now;
					subAccountWebUser.ModifyDate = DateTime.Now;

					Main<WebUser>.Change(subAccountWebUser);
				}
			}
			catch (Exception ex)
			{
				TraceLogging.LogInfo("ERROR: " + ex.ToString());
				nvRangeErrors.Add(string.Empty, ex.Message);
			}
		}

		/// <summary>
		/// Adds up the months of every row that has both an email and a months value. For example,
		/// "3", " 2 " and "x" give 3 + 2 + 0 = 5, and each value is written back trimmed and
		/// normalized.
		/// </summary>
		public virtual void GetTotalFees(out decimal creditCardCharge, long webUserId)
		{
            creditCardCharge = 0.00M;
            creditCardInformationModel.Amount = 0.00M;

            //Look at subaccounts
            int monthsToPurchase = 0;
			int totalMonthCount = 0;
			foreach (SubAccount subAccountGridInfo in subAccountsExisting)
			{
				if (string.IsNullOrWhiteSpace(subAccountGridInfo.MonthsToPurchase) == false &&
					string.IsNullOrWhiteSpace(subAccountGridInfo.Email) == false)
				{
					subAccountGridInfo.MonthsToPurchase = subAccountGridInfo.MonthsToPurchase.Trim();
					int.TryParse(subAccountGridInfo.MonthsToPurchase, out monthsToPurchase);
					subAccountGridInfo.MonthsToPurchase = monthsToPurchase.ToString();
					totalMonthCount += monthsToPurchase;
				}
			}
		
		    // get total from order for sub accounts
			if (totalMonthCount > 0)
			{
				// One order covers the whole month total. Amount holds its fees, and
				// creditCardCharge is that amount plus the card fee; when no months are requested,
				// both stay 0.
				Order nso = Main.Instance().OrderService.GetWebSubUserMonthlyOrder(webUserId, totalMonthCount);
				creditCardInformationModel.Amount = nso.TotalFees();

				creditCardCharge = creditCardInformationModel.AmountPlusFee();

				// A positive month count that prices below one cent is reported as an error.
				if (creditCardInformationModel.Amount < 0.01M)
				{
                    nvRangeErrors.Add(string.Empty, "Subscriber sub-account fee cannot be less than $0.01.");
				}
			}
		}
	}
}
