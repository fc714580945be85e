/*
 * Validates the answers on a marriage intro page for both parties. It adds messages to
 * nvRangeErrors and returns their count, where 0 means the page passed. The same checks run in two
 * branches: plain English text when kiosk languages are not in use, and translated prompts from
 * GetPromptFromKey in the preferred language when they are. A "yes" from either party throws away
 * the other messages and leaves a single customer-service message.
 */
using Landmark.Domain.MainModule.Entities;
using System;
using System.Linq;
using System.Web;

namespace LandmarkWeb.Models
{
    public class MarriageIntroFenreLiaModel : MarriageIntroModel
    {
        public override int Validate(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            if (!MarriageKioskLanguage.InUse())
            {
                if (MarriageIntroRedirectToUrlTitle == string.Empty)
                { nvRangeErrors.Add(string.Empty, "Invalid button names in view code."); }

                // Answers are trimmed, lower-cased and checked by substring, so a placeholder such
                // as "Select One" counts as no selection.
                if (BrideAnswer.Trim().ToLower().Contains("select"))
                { nvRangeErrors.Add(string.Empty, "Party 1 must make a selection."); }

                if (GroomAnswer.Trim().ToLower().Contains("select"))
                { nvRangeErrors.Add(string.Empty, "Party 2 must make a selection."); }

                // This runs after the other checks, so Clear removes any earlier messages and the
                // service message is the only one left.
                if (BrideAnswer.Trim().ToLower().Contains("yes") || GroomAnswer.Trim().ToLower().Contains("yes"))
                {
                    nvRangeErrors.Clear();
                    nvRangeErrors.Add(string.Empty, Main.Instance().GetSettingValue.NoLanguageACPMessage); // no data message.
                }
            }

            // This is the opposite of the first condition, so exactly one branch runs.
            if (MarriageKioskLanguage.InUse())
            {
                if (MarriageIntroRedirectToUrlTitle == string.Empty)
                { nvRangeErrors.Add(string.Empty, "Invalid button names in view code."); }

                if (BrideAnswer.Trim().ToLower().Contains("select"))
                { nvRangeErrors.Add(string.Empty, MarriageKioskLanguage.GetPromptFromKey("Party 1 must make a selection", PreferredLanguage)); }

                if (GroomAnswer.Trim().ToLower().Contains("select"))
                { nvRangeErrors.Add(string.Empty, MarriageKioskLanguage.GetPromptFromKey("Party 2 must make a selection", PreferredLanguage)); }

                if (BrideAnswer.Trim().ToLower().Contains("yes") || GroomAnswer.Trim().ToLower().Contains("yes"))
                {
                    nvRangeErrors.Clear();
                    nvRangeErrors.Add(string.Empty, MarriageKioskLanguage.GetPromptFromKey("ACP customer service", PreferredLanguage)); // no data message.
                }

            }

            return nvRangeErrors.Count;
        }
    }
}
