/*
 * Carries the text shown on the marriage kiosk introduction page and the answers of both parties,
 * and checks that each party has chosen an answer and has answered yes.
 */
using Landmark.Domain.MainModule.Entities;
using System;
using System.Linq;
using System.Web;

namespace LandmarkWeb.Models
{
    public class MarriageIntroModel
    {
        public const string MarriageIntroVisited = "MarriageIntroVisited";

        public MarriageIntroModel()
        {
            nvRangeErrors = new System.Collections.Specialized.NameValueCollection();
        }

        public string ValidationSummaryErrorTitle { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Header Text")]
        public string HeaderText { get; set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "Bride Header Text")]
        public string BrideHeaderText { get; set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "Bride Question")]
        public string BrideQuestionText { get; set; }
        public string BrideAnswer { get; set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "Groom Header Text")]
        public string GroomHeaderText { get; set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "Groom Question")]
        public string GroomQuestionText { get; set; }
        public string GroomAnswer { get; set; }
        public string GoToMarriageUrlWhenValid { get; set; }
        public string GoToCivilUnionUrlWhenValid { get; set; }
        public string MarriageIntroRedirectToUrlTitle { get; set; }
        public string MarriageIntroTitle { get; set; }

        public string MarriageKioskParty1 { get; set; }
        public string MarriageKioskParty2 { get; set; }
        public System.Collections.Specialized.NameValueCollection nvRangeErrors { get; set; }

        /// <summary>
        /// Returns the number of keys in nvRangeErrors. Every message is added under the empty key,
        /// and NameValueCollection groups its values by key, so the result is 0 when both answers
        /// pass and 1 when any message was added. PreferredLanguage is not read, and the messages
        /// are English only.
        /// </summary>
        virtual public int Validate(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            nvRangeErrors.Clear();
            // Matching is by substring on the trimmed, lower-cased answer, so "Select one" or "No"
            // each add a message; the two checks for a party are independent.
            if (BrideAnswer.Trim().ToLower().Contains("select")) { nvRangeErrors.Add(string.Empty, "Party 1 must make a selection."); }
            if (BrideAnswer.Trim().ToLower().Contains("no")) { nvRangeErrors.Add(string.Empty, "You must answer yes to proceed."); }

            if (GroomAnswer.Trim().ToLower().Contains("select")) { nvRangeErrors.Add(string.Empty, "Party 2 must make a selection."); }
            if (GroomAnswer.Trim().ToLower().Contains("no")) { nvRangeErrors.Add(string.Empty, "You must answer yes to proceed."); }

            return nvRangeErrors.Count;
        }
    }
}
