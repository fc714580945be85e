/*
 * Serves marriage kiosk prompts and pick lists in English, Spanish or Chinese. InUse loads the
 * fields of the document type "MarriageKioskLanguage" into a static dictionary keyed by trimmed
 * lower-case field name. Each field carries Prompt, SpanishPrompt and ChinesePrompt texts.
 * GetPromptFromKey and the select-list builders read that dictionary directly, so InUse must have
 * loaded it before they run. Translation and the combo strings read the lookup table through
 * Main.Instance().LookupRetriever instead. The cache is static, shared by all callers, and reloads
 * only when it is empty or its configuationreset field says true.
 */
using Landmark.Domain.MainModule.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace LandmarkWeb.Models
{
    //key/prompt/spanishprompt/chineseprompt
    //keys are simple and use the same key for all types on the screen
    //key can be used in Javascript
    //use all the keys in the recording page as namespace

    public static class MarriageKioskLanguage
    {
        public const string cMarriageKiosk = "MarriageKiosk";
        public const string cMarriageKioskExtention = "MarriageKiosk2";
        public const string cCivilUnionKioskDocType = "MarriageCivilUnionKiosk";

        public const string cPreferredLanguage = "PreferredLanguage";
        private const string cMarriageKioskLanguage = "MarriageKioskLanguage";
        /// <summary>
        /// Stays null until a load finds the document type; the prompt and list methods index it
        /// without a check.
        /// </summary>
        private static Dictionary<string, DocumentTypeField> docTypeFieldsMarriageKioskLanguage;


        /// <summary>
        /// Cached result of the last load; null means the next InUse call loads again.
        /// </summary>
        static bool? _InUse;
        public static bool InUse()
        {
            // The reset check runs first, so when configuationreset is true the cache is cleared
            // and this same call reloads.
            ResetForConfiguationSetup();
            if (_InUse == null)
                _InUse = LoadMarriageKioskLanguageTableEntrys();
            return Convert.ToBoolean(_InUse);
        }

        /// <summary>
        /// Matches by substring of the enum name, checked in the order English, Spanish, Chinese,
        /// All. "Spanish" or "eSpanish" gives eSpanish, an empty value gives eEnglish because every
        /// name contains it, and text found in none gives eNotApplicable. A null value makes
        /// String.Contains throw. It reads back the item values that GetSortedSelectListOfLanguages
        /// writes.
        /// </summary>
        public static ePreferredLanguage StringToEnum(string value)
        {
            ePreferredLanguage retVal = MarriageKioskLanguage.ePreferredLanguage.eNotApplicable;
            if (MarriageKioskLanguage.ePreferredLanguage.eEnglish.ToString().Contains(value))
            {
                retVal = MarriageKioskLanguage.ePreferredLanguage.eEnglish;
            }
            else if (MarriageKioskLanguage.ePreferredLanguage.eSpanish.ToString().Contains(value))
            {
                retVal = MarriageKioskLanguage.ePreferredLanguage.eSpanish;
            }
            else if (MarriageKioskLanguage.ePreferredLanguage.eChinese.ToString().Contains(value))
            {
                retVal = MarriageKioskLanguage.ePreferredLanguage.eChinese;
            }
            else if (MarriageKioskLanguage.ePreferredLanguage.eAll.ToString().Contains(value))
            {
                retVal = MarriageKioskLanguage.ePreferredLanguage.eAll;
            }
            return retVal;
        }

        //reset if the special key configuationreset exists and si part of configuation setup and set to true to reset lookups for the next marriage document
        static void ResetForConfiguationSetup()
        {
            // While that field's Prompt reads true, in any letter case, every InUse call reloads
            // the table, so edits to the prompts show up on the next call.
            if (docTypeFieldsMarriageKioskLanguage != null)
                if (docTypeFieldsMarriageKioskLanguage.ContainsKey("configuationreset"))
                    if (docTypeFieldsMarriageKioskLanguage["configuationreset"].Prompt.ToLower() == "true")
                    {
                        _InUse = null;
                    }
        }

        /// <summary>
        /// Fills a new dictionary and assigns it only once it is complete. If the document type is
        /// missing or has no positive id, any earlier dictionary is kept.
        /// </summary>
        static bool LoadMarriageKioskLanguageTableEntrys()
        {
            Landmark.Domain.MainModule.Entities.DocumentType _DocumentType = Main.Instance().DocTypeService.GetDocumentTypeByCode(cMarriageKioskLanguage); //"MarriageKioskLanguage"
            if (_DocumentType != null && _DocumentType.Id > 0)
            {
                string keyname;
                Dictionary<string, DocumentTypeField> holdDocumentFieldOffsetDictionary = new Dictionary<string, DocumentTypeField>();

                var documentTypeFieldList = Main.Instance().DocTypeService.GetDocumentTypeFieldsByDocTypeId(_DocumentType.Id);
                foreach (var documentFieldOffset in documentTypeFieldList)
                {
                    keyname = documentFieldOffset.FieldName.ToString().NullSafeTrimToLower();
                    // When two fields share a name after trimming and lower-casing, the first one
                    // returned wins.
                    if (!holdDocumentFieldOffsetDictionary.ContainsKey(keyname))
                    {
                        holdDocumentFieldOffsetDictionary.Add(keyname, documentFieldOffset);
                    }
                }
                docTypeFieldsMarriageKioskLanguage = holdDocumentFieldOffsetDictionary;
            }

            // True only when a dictionary exists with at least one entry, whether it came from
            // this load or an earlier one.
            return (docTypeFieldsMarriageKioskLanguage == null || docTypeFieldsMarriageKioskLanguage.Count <= 0) ? false : true;
        }

        /// <summary>
        /// Returns the prompt for a key in the chosen language. A missing key or an empty text
        /// gives a readable message in place of the prompt instead of an exception.
        /// </summary>
        public static string GetPromptFromKey(string key, ePreferredLanguage ePreferredLanguage)
        {
            string retVal = string.Empty;
            key = key.NullSafeTrimToLower();

            if (!docTypeFieldsMarriageKioskLanguage.ContainsKey(key))
            {
                retVal = key = key + " key not found in DocumentType MarriageKioskLanguage";
            }
            else
            {
                // eAll falls back to the English Prompt. eNotApplicable and eLanguage4 to
                // eLanguage6 match no branch, so they always end as the empty-text message.
                if (ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eAll ||
                    ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eEnglish)
                {
                    retVal = docTypeFieldsMarriageKioskLanguage[key].Prompt;
                }
                else if (ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eSpanish)
                {
                    retVal = docTypeFieldsMarriageKioskLanguage[key].SpanishPrompt;
                }
                else if (ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eChinese)
                {
                    retVal = docTypeFieldsMarriageKioskLanguage[key].ChinesePrompt;
                }

                retVal = retVal.NullSafeTrim();
                // For example, key "title" with eSpanish and a blank SpanishPrompt returns "title
                // eSpanish has empty text.".
                if (retVal == string.Empty)
                {
                    retVal = string.Format("{0} {1} has empty text.", key, ePreferredLanguage.ToString());
                }
            }
            return retVal;
        }


        /// <summary>
        /// Scans the lookups whose list is like the language name for a StringValue equal to the
        /// key, ignoring case and outer spaces. It returns that row's ListValue, or an empty string
        /// when no row matches.
        /// </summary>
        public static string TranslateToEnglish(string key, ePreferredLanguage eFromPreferredLanguage)
        {
            string retVal = string.Empty;
            key = key.NullSafeTrimToLower();
            // eSpanish becomes "Spanish".
            string language = eFromPreferredLanguage.ToString().Substring(1); //substring removes leading e
            List<LookupList> lookups = Main.Instance().LookupRetriever.GetActiveLookupsLike(language);
            foreach (LookupList i in lookups)
            {
                if (i.StringValue.NullSafeTrimToLower() == key)
                {
                    retVal = i.ListValue;
                    break;
                }
            }
            return retVal;
        }


        /// <summary>
        /// Offers the three language texts of one field as choices whose value equals their text.
        /// Unless insertValue is "none", an extra preselected item is added; the whole list is then
        /// sorted by Text, so that item lands wherever its text sorts, not necessarily at the top.
        /// </summary>
        public static List<SelectListItem> GetSortedSelectListFromDocTypeFieldTable(string listName, string insertText, string insertValue)
        {
            List<SelectListItem> retVal = new List<SelectListItem>();


            if (insertValue != "none")
            {
                retVal.Add(new SelectListItem()
                {
                    Text = insertText,
                    Value = insertValue,
                    Selected = true
                });
            }


            listName = listName.NullSafeTrimToLower();
            if (docTypeFieldsMarriageKioskLanguage.ContainsKey(listName))
            {
                var row = docTypeFieldsMarriageKioskLanguage[listName];
                retVal.Add(new SelectListItem() { Text = row.Prompt, Value = row.Prompt });
                retVal.Add(new SelectListItem() { Text = row.SpanishPrompt, Value = row.SpanishPrompt });
                retVal.Add(new SelectListItem() { Text = row.ChinesePrompt, Value = row.ChinesePrompt });
            }
            return retVal.OrderBy(x => x.Text).ToList();
        }



        /// <summary>
        /// Same shape, but each item's value is an enum name such as "eSpanish", which StringToEnum
        /// maps back to the language.
        /// </summary>
        public static List<SelectListItem> GetSortedSelectListOfLanguages(string listName, string insertText, string insertValue)
        {
            List<SelectListItem> retVal = new List<SelectListItem>();



            if (insertValue != "none")
            {
                retVal.Add(new SelectListItem()
                {
                    Text = insertText,
                    Value = insertValue,
                    Selected = true
                });
            }

            listName = listName.NullSafeTrimToLower();
            if (docTypeFieldsMarriageKioskLanguage.ContainsKey(listName))
            {
                var row = docTypeFieldsMarriageKioskLanguage[listName];
                retVal.Add(new SelectListItem() { Text = row.Prompt, Value = MarriageKioskLanguage.ePreferredLanguage.eEnglish.ToString() });
                retVal.Add(new SelectListItem() { Text = row.SpanishPrompt, Value = MarriageKioskLanguage.ePreferredLanguage.eSpanish.ToString() });
                retVal.Add(new SelectListItem() { Text = row.ChinesePrompt, Value = MarriageKioskLanguage.ePreferredLanguage.eChinese.ToString() });
            }
            return retVal.OrderBy(x => x.Text).ToList();
        }


        /// <summary>
        /// Appends one item for the named field in the chosen language, with the lower-cased field
        /// name as its value; a null list is created, hence the ref. eAll and the unmatched
        /// languages give an item with empty text, and an unknown name adds nothing.
        /// </summary>
        public static void BuildSelectListItemList(ref List<SelectListItem> lst, string listName, ePreferredLanguage ePreferredLanguage, bool bSelectedDefault)
        {
            if (lst == null)
                lst = new List<SelectListItem>();

            listName = listName.NullSafeTrimToLower();

            if (docTypeFieldsMarriageKioskLanguage.ContainsKey(listName))
            {
                string prompt = string.Empty;
                var row = docTypeFieldsMarriageKioskLanguage[listName];
                if (ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eEnglish)
                {
                    prompt = row.Prompt;
                }
                else if (ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eSpanish)
                {
                    prompt = row.SpanishPrompt;
                }
                else if (ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eChinese)
                {
                    prompt = row.ChinesePrompt;
                }

                if (!bSelectedDefault)
                {
                    lst.Add(new SelectListItem() { Text = prompt, Value = listName });
                }
                else
                {
                    lst.Add(new SelectListItem() { Text = prompt, Value = listName, Selected = true });
                }
            }
            var x = lst.OrderBy(x2 => x2.Text).ToList();
        }

        #region legacy GetComboValueMultiLanguage Combo Boxes Load with Pick Lists

        //uses Lookup Table values to build pick lists.

        //{Combo List}|Civilian|Activity Duty|SPOUSE RE DEPENDENT|

        public static string GetComboValueMultiLanguage(string FieldName, string PreferredLanguage)
        {
            string sRetVal = string.Empty;
            StringBuilder sb = new StringBuilder();


            // Builds the lookup list name from the field name plus the language name without its
            // first character, then removes every "Groom" and "Bride" wherever they occur.
            // "GroomOccupation" with "eSpanish" gives "OccupationSpanish", looked up as
            // "occupationspanish". PreferredLanguage must be at least one character long, or
            // Substring throws.
            string listName = FieldName + PreferredLanguage.Substring(1);
            listName = listName.Replace("Groom", string.Empty).Replace("Bride", string.Empty).Trim(); //strip the first prefix off



            // Rows are ordered by ListValue, but their StringValue is what gets written out.
            var results = Main.Instance().LookupRetriever.GetActiveLookups(listName.ToLower()).OrderBy(m => m.ListValue);
            foreach (var item in results)
            {
                if (sb.Length == 0)
                {
                    sb.Append("{ComboList}|");
                }
                sb.Append(item.StringValue + "|");
            }


            sRetVal = sb.ToString();
            // Drops the trailing separator: "{ComboList}|A|B|" becomes "{ComboList}|A|B".
            int last = sRetVal.LastIndexOf("|");
            if (last > -1)
            {
                sRetVal = sRetVal.Substring(0, last);
            }

            // With no active lookups the builder stays empty, so the caller gets an error entry
            // naming the list instead of an empty string.
            if (string.IsNullOrWhiteSpace(sRetVal))
            {
                sRetVal = "{ComboList}| Configuration Error - Table LOOKUP does not have a LISTNAME for " + listName;
            }

            return sRetVal;
        }
        #endregion

        #region getComboValueSingleLanguage Combo Boxes Load with Pick Lists

        //uses Lookup Table values to build pick lists.

        //{Combo List}|Civilian|Activity Duty|SPOUSE RE DEPENDENT|

        public static string GetComboValueSingleLanguage(string FieldName)
        {
            string sRetVal = string.Empty;
            StringBuilder sb = new StringBuilder();


            string listName = FieldName;

            // Uses the field name unchanged as the list name and writes each trimmed ListValue,
            // skipping blanks and keeping the trailing separator: values "X", "" and "Y" give
            // "{ComboList}|X|Y|".
            var results = Main.Instance().LookupRetriever.GetActiveLookups(listName.ToLower()).OrderBy(m => m.ListValue);
            string str;
            foreach (var item in results)
            {
                if (sb.Length == 0)
                {
                    sb.Append("{ComboList}|");
                }
                str = item.ListValue.NullSafeTrim();
                if (str != string.Empty)
                {
                    str += "|";
                    sb.Append(str);
                }

            }

            sRetVal = sb.ToString();

            // If every value is blank the text is "{ComboList}|", which is not whitespace, so the
            // error entry appears only when there are no rows at all.
            if (string.IsNullOrWhiteSpace(sRetVal))
            {
                sRetVal = "{ComboList}| Configuration Error - Table LOOKUP does not have a LISTNAME for " + listName;
            }
            return sRetVal;
        }
        #endregion

        /// <summary>
        /// The names matter more than the numbers: StringToEnum matches text against them, and
        /// TranslateToEnglish drops the leading "e" to form the lookup name.
        /// </summary>
        public enum ePreferredLanguage
        {
            eNotApplicable = 0,
            eEnglish = 1,
            eLanguage4 = 2,
            eSpanish = 3,
            eLanguage5 = 4,
            eChinese = 5,
            eLanguage6 = 6,
            eAll = 7
        }
    }
}
