/*
 * Stand-alone helpers for the web layer. They turn stored or posted text into booleans, send one
 * email and report any failure as a message string, and make a ten-digit numeric code. They also
 * check the format of SSNs, emails, dates and phone numbers, split an eight-character date, count
 * whole years between two dates, and read the default search start date from settings. The methods
 * share no state and need no call order.
 */
using Landmark.Domain.MainModule.Entities;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LandmarkWeb.Content.Misc
{
    public static class Misc
    {
        /// <summary>
        /// Null stays null. Any other value gives a bool that is true only when the
        /// NullSafeTrimToLower result is "1", "on" or starts with "t". So "t" and "true" give true,
        /// while "", "f" and "yes" give false.
        /// </summary>
        public static bool? NormalizeTrueFalse(string dbValue)
        {
            if (dbValue == null)
            {
                return null;
            }
            else
            {
                bool truefalse = false;     //default for null or empty or equal to x "F" is returned as false
                dbValue = dbValue.NullSafeTrimToLower();
                if (dbValue == "1" || dbValue.StartsWith("t") || dbValue == "on")
                    truefalse = true;
                return truefalse;
            }
        }

        /// <summary>
        /// Calls SendEmail on the caller's own thread and drops its result string, so any
        /// background work must be arranged by the caller.
        /// </summary>
        public static void SendEmailBackGroundThread(string viewMsgSuccess, string LastName, string FirstName, string Email, string title, string body, bool EmailBodyIsHtml)
        {
            SendEmail(viewMsgSuccess, LastName, FirstName, Email, title, body, EmailBodyIsHtml);
        }

        //Sends email and returns result
        public static string SendEmail(string viewMsgSuccess, string LastName, string FirstName, string Email, string title, string body, bool EmailBodyIsHtml)
        {
            string info = string.Empty;
            // Exceptions from the send are caught, so callers see a failure only as a returned
            // string that starts with "ERROR: ". That prefix is followed by a fixed text when the
            // error mentions "mailbox unavailable" in any case, or by the exception message
            // otherwise.
            try
            {
                Main.SendEMail(Email, LastName + " " + FirstName, title, body, EmailBodyIsHtml, null, "");
                info = viewMsgSuccess;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("mailbox unavailable"))
                {
                    info = string.Format("The mailbox may no longer be valid.  Email could not be sent.");
                }
                else
                {
                    info = ex.Message;
                }
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                info = "ERROR: " + info;
            }
            return info;
        }

        //to help users temporarily log in
        public static string GetRandomPassword()
        {
            string characters = "123456789";
            char[] code = new char[10];
            using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < code.Length; i++)
                {
                    random.GetBytes(buffer);
                    // Each digit uses four random bytes read as a uint, taken modulo 9 to give an
                    // index from 0 to 8 into "1" to "9". For example, 4294967295 % 9 = 3 selects
                    // '4', and zero never appears.
                    code[i] = characters[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)characters.Length)];
                }
            }
            string generateHelpLoginCode = new string(code);
            return generateHelpLoginCode;
        }

        public static bool IsValidSSN(string stringToCheck)
        {
            // Checks format only. It accepts nine bare digits, or 3-2-4 digit groups split by
            // hyphens or by single whitespace characters; mixed separators, such as a hyphen then
            // a space, fail.
            Regex rgx2 = new Regex("^\\d{9}$|^\\d{3}-\\d{2}-\\d{4}$|^\\d{3}\\s\\d{2}\\s\\d{4}$");
            return rgx2.IsMatch(stringToCheck);
        }


        public static bool IsValidEmail(string stringToCheck)
        {
            bool success = true;

            stringToCheck = stringToCheck.NullSafeTrim();
            // Requires an '@' at index 1 or later, so "a@" passes while "@x.com" and text without
            // '@' fail.
            if (stringToCheck.IndexOf('@') < 1)
            {
                success = false;
            }

            return success;
        }

        public static string FormatDateString(string r)
        {
            r = r.NullSafeTrim();
            // Any eight characters with no slash are split 2/2/4 without checking for digits, so
            // "12345678" becomes "12/34/5678". Other input comes back only trimmed.
            if (r.Length == 8 && r.IndexOf('/') == -1)
            {
                r = string.Format("{0}/{1}/{2}", r.Substring(0, 2), r.Substring(2, 2), r.Substring(4, 4));
            }
            return r;
        }

        

        public static bool IsValidDate(string dateToCheck)
        {
            DateTime dtResult;
            bool success = true;

            if (!DateTime.TryParse(dateToCheck, out dtResult))
            {
                success = false;
            }
            return success;
        }

        public static bool IsPhoneNumber(string phoneNumber)
        {
            phoneNumber = phoneNumber.Replace("-", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty);
            return (phoneNumber.Length >= 9 && phoneNumber.Length <= 15) && phoneNumber.All(char.IsNumber);
        }

        

        public static int TotalYearsBetweenDates(DateTime dt1, DateTime dt2)
        {
            int numYears = 0;
            DateTime dummyDateTime = new DateTime(1, 1, 1);
            try
            {
                TimeSpan Diff_dates = dt2 - dt1;
                if (dt2 < dt1)
                {
                    Diff_dates = dt1 - dt2;
                }

                // The absolute difference is added to January 1 of year 1, and that year minus 1
                // counts whole years. A gap of 364 days gives 0, and 365 or 366 days gives 1.
                numYears = (dummyDateTime + Diff_dates).Year - 1;

            }
            catch (Exception)
            {
                // Any exception during the calculation is reported as int.MaxValue rather than
                // thrown.
                numYears = int.MaxValue;
            }
            return numYears;
        }




        public static DateTime GetDefaultBeginDate()
        {
            DateTime dt = DateTime.Parse("10/1/1983");
            string testStart = Main.Instance().GetSettingValue.GetPreference("beginsearchdate");
            if (!string.IsNullOrWhiteSpace(testStart))
            {
                // A non-blank beginsearchdate setting replaces the built-in default.
                // DateTime.Parse throws if the setting cannot be parsed.
                dt = DateTime.Parse(testStart);
            }
            return dt;
        }



        public static bool GetBooleanValueFromCheckBox(object obj)
        {
            bool result = false;

            if (obj != null)
            {
                string testValue = obj.ToString().ToLower().Trim();
                if (testValue != string.Empty)
                {
                    testValue = testValue.ToLower();
                    // Unlike NormalizeTrueFalse, null gives false, and only "on", "true" or "1"
                    // count, so "t" is false.
                    if (testValue == "on" || testValue == "true" || testValue == "1")
                        result = true;
                }
            }
            return result;
        }
    }
}
