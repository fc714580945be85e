/*
 * Collects microfilm copy requests. MicrofilmProperties holds one added request line.
 * MicrofilmModel holds the form fields for the line being entered, the list of added lines and the
 * email fields. VerifyAdd checks the entered line before it is added, and VerifySubmit checks the
 * whole request before sending. Both clear nvRangeErrors first, then normalize fields to trimmed
 * upper case and store them back.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using System.ComponentModel.DataAnnotations;
using System.Collections.Specialized;

namespace LandmarkWeb.Models
{
    public class MicrofilmProperties : IMicrofilmProperties
    {
        /// <summary>
        /// The type argument is stored as docType.
        /// </summary>
        public MicrofilmProperties(int lineNumber, string microfilmPropertiesId, string type, string book, string page, string comments)
        {
            this.lineNumber = lineNumber;
            this.MicrofilmPropertiesId = microfilmPropertiesId;
            this.docType = type;
            this.book = book;
            this.page = page;
            this.comments = comments;
        }

        public int lineNumber { get; set; }
        public string MicrofilmPropertiesId { get; set; }

        public string docType { get; set; }
        public string book { get; set; }
        public string page { get; set; }
        public string comments { get; set; }
    }

    public class MicrofilmModel
    {
        /// <summary>
        /// Request lines already added by the caller; VerifySubmit counts only those that have a
        /// book.
        /// </summary>
        public List<IMicrofilmProperties> tMicrofilmProperties = new List<IMicrofilmProperties>();

        public MicrofilmModel()
        {
            // The collection is created here so both verify methods can call Clear without a null
            // check.
            nvRangeErrors = new NameValueCollection();
        }

        public NameValueCollection nvRangeErrors { get; set; }

        //store Page, Bood, comment, other (book type)
        [StringLength(100, MinimumLength = 1)]
        [Display(Name = "Type")]
        public string docType { get; set; }

        [StringLength(100, MinimumLength = 1)]
        [Display(Name = "Book")]
        public string book { get; set; }

        [StringLength(100, MinimumLength = 1)]
        [Display(Name = "Page")]
        public string page { get; set; }

        [DataType(DataType.MultilineText)]
        [StringLength(255, MinimumLength = 0)]
        [Display(Name = "Comment")]
        public string comments { get; set; }

        [Display(Name = "Send yourself a copy")]
        public bool SendyourselfACopy { get; set; }

        [Required]
        [Display(Name = "Email Address")]
        public string EmailUser { get; set; }

        [Required]
        [Display(Name = "Email Address Confirm")]
        public string EmailUserConfirm { get; set; }

        //DropDown List Pre Selected Values
        public static IEnumerable<SelectListItem> DocTypeItems { get; set; }


        /// <summary>
        /// Clears only the entry fields; added lines and email fields are kept.
        /// </summary>
        public void Reset()
        {
            this.docType = this.book = this.page = this.comments = string.Empty;
        }

        public void VerifyAdd()
        {
            nvRangeErrors.Clear();
            this.docType = StringExtensions.NullSafeTrimToUpper(this.docType);

            // A placeholder choice containing "select" in any case counts as no type chosen.
            if (this.docType == string.Empty || this.docType.ToLower().Contains("select"))
            {
                // All messages use the empty key, so NameValueCollection gathers them as several
                // values under that one key.
                nvRangeErrors.Add("", "DocType is required.");
            }
            this.book = StringExtensions.NullSafeTrimToUpper(this.book);
            if (this.book == string.Empty)
            {
                nvRangeErrors.Add("", "Book is required.");
            }
            this.page = StringExtensions.NullSafeTrimToUpper(this.page);
            if (this.page == string.Empty)
            {
                nvRangeErrors.Add("", "Page is required.");
            }
            // Comments are optional; they are only normalized.
            this.comments = StringExtensions.NullSafeTrimToUpper(this.comments);
        }

        public void VerifySubmit()
        {
            nvRangeErrors.Clear();
            this.docType = StringExtensions.NullSafeTrimToUpper(this.docType);
            // A real type still left in the entry fields means a line was never added, so submit
            // is refused and the other checks are skipped.
            if (this.docType != string.Empty && this.docType.ToLower().Contains("select") == false)
            {
                nvRangeErrors.Add("", "Complete the addition of all requests before clicking 'Submit'.");
            }
            else
            {
                int requestCount = 0;
                foreach (IMicrofilmProperties tMicrofilmProperty in tMicrofilmProperties)
                {
                    // Lines with an empty book are not counted; three lines with one empty book
                    // count as 2.
                    if (tMicrofilmProperty.book != string.Empty)
                    {
                        requestCount++;
                    }
                }

                if (requestCount == 0)
                {
                    nvRangeErrors.Add("", "A request for no documents is invalid.");
                }

                this.EmailUser = StringExtensions.NullSafeTrimToUpper(this.EmailUser);
                this.EmailUserConfirm = StringExtensions.NullSafeTrimToUpper(this.EmailUserConfirm);
                // The email is required; because both fields are trimmed and upper-cased first,
                // entries that differ only in case or surrounding spaces still match.
                if (this.EmailUser == string.Empty)
                {
                    nvRangeErrors.Add("", "Email Address is required.");
                }
                else if (this.EmailUser != this.EmailUserConfirm)
                {
                    nvRangeErrors.Add("", "Email and Confirm email do not match.");
                }
            }
        }
    }
}
