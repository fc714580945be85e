/*
 * Holds a web user's registration and profile form, checks it, and moves it to and from a stored
 * WebUser through the Main.Instance() services. LoadWebUser fills the form from a stored user, and
 * ValidateModelRange checks the entered values into nvRangeErrors. CreateWebUser adds a user by
 * email and then calls UpdateWebUser to copy the other fields. UpdateWebUserPre first refuses an
 * email already used by another account. Each of these calls empties nvRangeErrors and
 * InformationMessages at its start, so the errors describe only the latest call. The remaining
 * methods compute subscription status and text from a WebUser and settings.
 */
namespace LandmarkWeb.Models
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel.DataAnnotations;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Net.Mail;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Mvc;
    using global::Landmark.Application.MainModule;
    using global::Landmark.Domain.MainModule.Entities;

    // http://stackoverflow.com/questions/1452299/what-is-the-difference-between-a-viewmodel-and-a-dto
    // http://stackoverflow.com/questions/59111/what-is-a-dto-and-when-do-i-use-it
    // http://stackoverflow.com/questions/157882/dto-distinct-from-value-object-or-view-model/158322#158322
    // http://msdn.microsoft.com/en-us/library/dd410407.aspx

    public class RegisterWebUserModel //DTO
    {
        /// <summary>
        /// Initialized here, before the constructor body runs, so Clear can empty both collections
        /// from the constructor. Required-field messages use the empty key and field messages use
        /// the property name. NameValueCollection keeps every value added under the same key.
        /// </summary>
        public NameValueCollection nvRangeErrors = new NameValueCollection();
        public StringCollection InformationMessages = new StringCollection();

        public RegisterWebUserModel()
        {
            this.Clear();
        }

        #region NoMVC.cs functions
        public int WebUserId { get; set; }
        public int AgentId { get; set; }
        public bool Authenticated { get; set; }

        [Display(Name = "Company Name")]
        public string CompanyName { get; set; }

        [Display(Name = "User Name")]
        public string UserName { get; set; }

        [DataType(DataType.EmailAddress)]
        [Display(Name = "E-Mail:")]
        public string Email { get; set; }

        [DataType(DataType.EmailAddress)]
        [Display(Name = "Confirm E-Mail:")]
        public string ConfirmEmail { get; set; }

        [Display(Name = "First Name:"), StringLength(50, MinimumLength = 1)]
        public string FirstName { get; set; }

        [Display(Name = "Last Name:"), StringLength(50, MinimumLength = 1)]
        public string LastName { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Password:")]
        public string Password { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Confirm Password:")]
        public string ConfirmPassword { get; set; }

        [DataType(DataType.PhoneNumber)]
        [Display(Name = "Phone:")]
        public string PhoneNumber { get; set; }

        [Display(Name = "Address Line 1:"), StringLength(150, MinimumLength = 0)]
        public string AddressLine1 { get; set; }

        [Display(Name = "Address Line 2:"), StringLength(150, MinimumLength = 0)]
        public string AddressLine2 { get; set; }

        [Display(Name = "City"), StringLength(50, MinimumLength = 0)]
        public string City { get; set; }

        [Display(Name = "State:"), StringLength(20, MinimumLength = 0)]
        public string State { get; set; }

        [Display(Name = "Zip:"), StringLength(50, MinimumLength = 0)]
        public string ZipCode { get; set; }

        [Display(Name = "How much is the sum?")]
        public string Captcha { get; set; }

        [Display(Name = "Subscriber Level")]
        public int SubscriberLevel { get; set; }

        [Display(Name = "Paid To")]
        public DateTime PaidToDate { get; set; }

        public int MasterAccountId { get; set; }

        [Display(Name = "Email Purchases Receipts")]
        public bool WantReceiptEmail { get; set; }

        public int SubscriptionBank { get; set; }

        public WebUser LoadWebUser(string userName)
        {
            // Looks the user up with the given name used as an email address. When none is found,
            // it returns null and leaves the model unchanged.
            WebUser ru = Main.Instance().GetWebUserByEmail(userName);

            if (ru != null)
            {
                UserName = ru.UserName;
                // Convert turns a null value into 0, false or DateTime.MinValue instead of
                // throwing.
                WebUserId = Convert.ToInt32(ru.Id);
                AgentId = Convert.ToInt32(ru.AgentId);
                Authenticated = Convert.ToBoolean(ru.Authenticated);

                #region ru.Properties to RegisterWebUserModel.Properties
                UserName = ru.UserName;
                Email = ru.Email;
                ConfirmEmail = ru.Email;
                CompanyName = ru.CompanyName;
                FirstName = ru.FirstName;
                LastName = ru.LastName;
                // Both password fields receive the stored hash. A later ValidateModelRange then
                // sees them equal, and UpdateWebUser can recognise the hash and keep it.
                Password = ru.PasswordHash;
                ConfirmPassword = ru.PasswordHash;
                PhoneNumber = ru.PhoneNumber;
                AddressLine1 = ru.AddressLine1;
                AddressLine2 = ru.AddressLine2;
                City = ru.City;
                State = ru.State;
                ZipCode = ru.ZipCode;
                SubscriberLevel = Convert.ToInt32(ru.SubscriberLevel);
                PaidToDate = Convert.ToDateTime(ru.PaidToDate);
                MasterAccountId = Convert.ToInt32(ru.MasterAccountId);
                // This writes false into the loaded entity itself, not only into the model.
                if (!ru.WantReceiptEmail.HasValue) ru.WantReceiptEmail = false;
                WantReceiptEmail = Convert.ToBoolean(ru.WantReceiptEmail);
                SubscriptionBank = Convert.ToInt32(ru.SubscriptionBank);
                #endregion
            }
            return ru;
        }


        /// <summary>
        /// Business Logic, no data storage.
        /// </summary>

        public static bool SubscriptionHasExpired(WebUser webUser)
        {
            // Only subscriber level 1 with no paid-to date, or one already past, counts as
            // expired. In quantity-based mode an empty bank (below 1) turns the answer back to
            // false. Example: level 1, paid to yesterday, bank 0 gives false in quantity mode and
            // true otherwise.
            bool tf = false;

            if (webUser.SubscriberLevel == 1 && (webUser.PaidToDate == null ||
                                          webUser.PaidToDate < DateTime.Now))
            {
                tf = true;
            }
            if (Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities() &&
                     webUser.SubscriptionBank < 1)
            {
                tf = false;
            }
            return tf;
        }

        public static bool ValidMasterChild(WebUser webUser)
        {
            // False only for a level 1 user whose own id equals its master account id; every other
            // combination passes.
            bool tf = true;

            if (webUser.SubscriberLevel == 1 && webUser.Id == webUser.MasterAccountId)
            {
                tf = false;
            }
            return tf;
        }

        public void Clear()
        {
            // Messages are cleared first. WebUserId, PaidToDate, MasterAccountId, SubscriptionBank
            // and Captcha are not reset, and WantReceiptEmail defaults to true.
            AllPublicMethods();
            AgentId = 0;
            Authenticated = false;
            Email = string.Empty;
            // Email was just set empty, so UserName is empty too.
            UserName = Email.ToString();
            ConfirmEmail = string.Empty;
            CompanyName = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;
            Password = string.Empty;
            ConfirmPassword = string.Empty;
            PhoneNumber = string.Empty;
            AddressLine1 = string.Empty;
            AddressLine2 = string.Empty;
            City = string.Empty;
            State = string.Empty;
            ZipCode = string.Empty;
            SubscriberLevel = 0;
            WantReceiptEmail = true;
        }

        public void TrimAll()
        {
            // Trims the text fields of the form; Captcha and the numeric and date fields are left
            // as they are.
            Email = Email.NullSafeTrim();
            UserName = UserName.NullSafeTrim();
            ConfirmEmail = ConfirmEmail.NullSafeTrim();
            CompanyName = CompanyName.NullSafeTrim();
            FirstName = FirstName.NullSafeTrim();
            LastName = LastName.NullSafeTrim();
            Password = Password.NullSafeTrim();
            ConfirmPassword = ConfirmPassword.NullSafeTrim();
            PhoneNumber = PhoneNumber.NullSafeTrim();
            AddressLine1 = AddressLine1.NullSafeTrim();
            AddressLine2 = AddressLine2.NullSafeTrim();
            City = City.NullSafeTrim();
            State = State.NullSafeTrim();
            ZipCode = ZipCode.NullSafeTrim();
        }

        private void AllPublicMethods()
        {
            nvRangeErrors.Clear();
            InformationMessages.Clear();
        }

        /// <summary>
        /// Like a domain model
        /// </summary>

        public void ValidateModelRange(string Captcha)
        {
            // Messages are cleared and fields trimmed first, so the errors reflect only this call
            // and the comparisons ignore surrounding spaces.
            AllPublicMethods();
            TrimAll();

            // Checks keep running after a failure, so one call can report several problems.
            if (Email == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "EMail is Required.");
            }
            if (Email != ConfirmEmail)
            {
                nvRangeErrors.Add("ConfirmEmail", "E-Mail and Confirm E-Mail must match.");
            }
            if (Password == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "Password is Required.");
            }
            if (Password != ConfirmPassword)
            {
                nvRangeErrors.Add("ConfirmPassword", "Password and Confirm Password must match.");
            }
            if (PhoneNumber == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "PhoneNumber is Required.");
            }
            if (!string.IsNullOrWhiteSpace(PhoneNumber))
            {
                //(xxx)-xxx-xxxx  OR  xxx(-)xxx-xxxx
                if (!Regex.IsMatch(PhoneNumber, @"((\(\d{3}\) ?)|(\d{3}-))?\d{3}-\d{4}"))
                {
                    nvRangeErrors.Add("PhoneNumber", "Phone number is invalid.");
                }
            }
            // The email format is tested only when nothing above failed, so with a bad phone
            // number a malformed email is not reported in this call.
            if (nvRangeErrors.Count == 0)
            {
                try
                {
                    // MailAddress throws on a string it cannot parse; the instance itself is
                    // discarded.
                    MailAddress m = new MailAddress(Email);
                }
                catch (Exception)
                {
                    nvRangeErrors.Add("Email", "Email format is invalid.");
                }
            }
            if (FirstName == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "FirstName is Required.");
            }
            if (LastName == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "LastName is Required.");
            }
            if (ZipCode == string.Empty)
            {
                nvRangeErrors.Add(string.Empty, "ZipCode is Required.");
            }

            bool isRequired = Main.Instance().GetSettingValue.WebUserRegisterRequireAddress;
            if (isRequired)
            {
                if (AddressLine1 == string.Empty)
                {
                    nvRangeErrors.Add(string.Empty, "AddressLine1 is Required.");
                }
                if (State == string.Empty)
                {
                    nvRangeErrors.Add(string.Empty, "State is Required.");
                }
                if (City == string.Empty)
                {
                    nvRangeErrors.Add(string.Empty, "City is Required.");
                }
            }
            
            // The parameter shadows the property, so the caller's answer is compared with
            // this.Captcha. The value "NotOnUpdate" skips the check.
            if (Captcha != "NotOnUpdate")
            {
                if (Captcha != this.Captcha)
                {
                    nvRangeErrors.Add("Captcha", "Wrong value of sum, please try again.");
                }
            }
        } // ValidateModelRange


        /// <summary>
        /// Above is "Like a domain model"
        /// Below is Data Access, Data Persistence
        /// </summary>


        public WebUser CreateWebUser()
        {
            AllPublicMethods();

            WebUser ru = null;

            // The user is first added with the email as both email and user name. The remaining
            // fields are copied by UpdateWebUser once the add has succeeded.
            try
            {
                //Start is by email alone.

                ru = WebUser.CreateNew();
                ru.Email = this.Email;
                ru.UserName = this.Email;
                Main.Instance().WebUserService.Add(ru);
                // Reads the id that the Add call left on the entity.
                WebUserId = Convert.ToInt32(ru.Id);
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                ru = null;
                // A duplicate is recognised by the text "duplicate key" in the inner exception, or
                // in the exception itself when there is no inner one. Any other failure gets a
                // generic message, and the method returns null.
                if ((ex.InnerException ?? ex).ToString().ToLower().Contains("duplicate key"))
                {
                    nvRangeErrors.Add(string.Empty, "A user with this email account already exist.  Contact the site administrator to get the password reset.");
                }
                else
                {
                    nvRangeErrors.Add(string.Empty, "User failed to create.");
                }
            }
            if (ru != null && nvRangeErrors.Count == 0)
            {
                // UpdateWebUser clears the messages again, which loses nothing here because none
                // were added.
                UpdateWebUser(ru);
            }
            return ru;
        }

        /// <summary>
        /// Account or email address change.
        /// </summary>

        private bool ChangeWebUserAccountNameAndEmailAddress(WebUser user)
        {
            bool tf = false;

            // The comparison ignores case, so changing only the casing of the email skips the
            // lookup. The return value tells whether the name differs.
            if (!string.Equals(user.UserName, Email, StringComparison.CurrentCultureIgnoreCase))
            {
                tf = true;
                WebUser newUser = Main.Instance().GetWebUserByEmail(Email);
                if (newUser != null)
                {
                    nvRangeErrors.Add(string.Empty, "The new email address is already in use.  This account cannot be changed to that address.");
                }
            }
            return tf;
        }

        public void UpdateWebUserPre(WebUser user)
        {
            AllPublicMethods();
            ChangeWebUserAccountNameAndEmailAddress(user);

            // UpdateWebUser clears the messages itself, so the in-use check has to gate the call
            // here or its error would be lost.
            if (nvRangeErrors.Count == 0)
            {
                    UpdateWebUser(user);
            }
        }

        public void UpdateWebUser(WebUser user)
        {
            AllPublicMethods();

            // A null user is reported as an error rather than thrown.
            if (user == null) nvRangeErrors.Add(string.Empty, "UpdateWebUser(WebUser user), user is null");
            else
            {
                try
                {
                    user.UserName = this.Email;
                    user.Email = this.Email;
                    user.Email = this.Email;
                    user.CompanyName = this.CompanyName;
                    user.FirstName = this.FirstName;
                    user.LastName = this.LastName;
                    // A password with salt flag 1 that starts with "1000:" in any case and is 70
                    // characters after trimming is taken as the hash loaded by LoadWebUser and
                    // left alone. Anything else is treated as new text and passed to
                    // ChangePassword.
                    if (user.PasswordSalt == 1 &&
                        Password.NullSafeTrimToLower().StartsWith("1000:") &&
                        Password.NullSafeTrim().Length == 70) //this means its encryped already
                    { } 
                    else
                    {
                        user.PasswordHash = Password;
                        user.PasswordSalt = 0;
                        user.ChangePassword(Password); //Makes Password 1000:SOMETHING
                    }
                    user.PhoneNumber = this.PhoneNumber;
                    user.AddressLine1 = this.AddressLine1;
                    user.AddressLine2 = this.AddressLine2;
                    user.City = this.City;
                    user.State = this.State;
                    user.ZipCode = this.ZipCode;
                    user.WantReceiptEmail = this.WantReceiptEmail;
                    Main.Instance().WebUserService.Change(user);
                }
                catch (Exception ex)
                {
                    TraceLogging.LogInfo("ERROR: " + ex.ToString());
                    // Any failure, including one from the service Change call, becomes a message
                    // under the empty key. The entity may already hold some of the copied values.
                    nvRangeErrors.Add(string.Empty, ex.Message);
                }
            }
        }


        public string GetPaidToText()
        {
            WebUser wu = Main.Instance().WebUserService.GetById(Convert.ToInt32(WebUserId));

            // When the user belongs to a master account, the master's record decides the text.
            if (wu.MasterAccountId > 0) wu = Main.Instance().WebUserService.GetById(Convert.ToInt32(wu.MasterAccountId));
            if (wu == null) return string.Empty;

            // A subscriber level of 0 or below keeps this default.
            string rt = "Subscriber Status: Subscribe Now";

            // In date-based mode, a paid-to date after now gives "Subscription Paid To <date>",
            // and otherwise "Subscription Expired On <date>".
            if (wu.SubscriberLevel > 0 &&
                !Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities())
            {
                if (wu.PaidToDate > DateTime.Now)
                {
                    rt = @"Subscription Paid To: " +
                        Convert.ToDateTime(wu.PaidToDate).ToShortDateString();
                }
                else
                {
                    rt = @"Subscription Expired On: " +
                        Convert.ToDateTime(wu.PaidToDate).ToShortDateString();
                }
            }
            if (wu.SubscriberLevel > 0 &&
                Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities())
            {
                // Quantity-based mode needs both a future date and a positive bank. The two bank
                // values the code labels Unlimited and Corporate show that label instead of the
                // count. Example: level 2, bank 5 and a future paid-to date give "Paid To <date>.
                // Bank 5. ".
                if (wu.PaidToDate > DateTime.Now && wu.SubscriptionBank > 0)
                {
                    //Unlimited, no quantities
                    if (wu.SubscriptionBank == 999999)
                    {
                        rt = string.Format(@"Paid To {0}. (Unlimited)",
                            Convert.ToDateTime(wu.PaidToDate).ToShortDateString());

                    }
                    else if (wu.SubscriptionBank == 888888) //Corporate
                    {
                        rt = string.Format(@"Paid To {0}. (Corporate)",
                            Convert.ToDateTime(wu.PaidToDate).ToShortDateString());
                    }
                    else
                    {
                        rt = string.Format(@"Paid To {0}. Bank {1}. ",
                          Convert.ToDateTime(wu.PaidToDate).ToShortDateString(),
                           wu.SubscriptionBank);
                    }
                }
                else
                {
                    // This test reads the model's own SubscriptionBank, not the loaded record's.
                    if (SubscriptionBank < 1)
                    {
                        rt = "Expired.  Empty Bank. ";
                    }
                    else
                    {
                        rt = string.Format(@"Expired on {0}. ",
                            Convert.ToDateTime(wu.PaidToDate).ToShortDateString());
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// Business Rules.
        /// </summary>
        public bool ShowSubAccounts()
        {
            // True only for an account with no master, a subscriber level above 0 and sub-accounts
            // not switched off in settings.
            bool tf = false;

            if (this.MasterAccountId == 0) //Block any child.
            {
                if (this.SubscriberLevel > 0 &&
                    !Main.Instance().GetSettingValue.GetSubAccountsOff)
                {
                    tf = true;
                }
            }
            return tf;
        }
        #endregion


    } //  RegisterWebUserModel
} //  LandmarkWeb.Models
