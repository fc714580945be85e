/*
 * This partial SearchController turns each SearchResult into one row of grid cells and also
 * answers several small AJAX requests used by the search pages. GetNormalJsonResultItem adds cells
 * to a WebSearchResults under keys "0", "1", "2" and so on from a running counter, so which
 * columns appear, and their keys, depend on the flags passed in and on Main settings. The caller's
 * row count is passed by ref and advanced once per row; it sets row parity and the row id. The
 * remaining actions cover the captcha decision from a session counter, subdivision autocomplete
 * from a cached list, lot status lookup, a session flag for legal fields, and an abstract search
 * that maps legal lookups into Abstract models.
 */
using Landmark.Domain.MainModule.Entities;
using Landmark.Services.SmartSearch;
using LandmarkWeb.Helpers;
using LandmarkWeb.Models;
using LandmarkWeb.Models.MyList;
using LandmarkWeb.Models.Search;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PasswordSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
        /// <summary>
        /// Each Add call passes a key, the display string (possibly prefixed with "nobreak_",
        /// "hidden_", "unclickable_" or "legalfield_"), the raw value and sometimes a field name.
        /// Keys are positional, so adding or removing any conditional cell shifts the key of every
        /// cell after it.
        /// </summary>
        private WebSearchResults GetNormalJsonResultItem(SearchTypeEnum searchType,
            bool showCart, bool showTown, bool showLocation, bool imageCount, string commaReplace, bool showConsideration,
            HashSet<String> legalSearchFieldsList, bool showAllLegalFields, ref int count, int total, int maxLinks, string confidentialTextSetting,
            bool confidential, SearchResult x)
        {
            var result = new WebSearchResults(confidentialTextSetting, x.Confidential, confidential);
            var counter = 0;
            var class2 = "";
            // The count is advanced before use, so the first row is 1 and is odd: odd rows get
            // class "result" and even rows get "even result".
            count = count + 1;
            if ((count % 2) == 0)
                class2 = "even result";
            else
                class2 = "result";

            // The count is left-padded to the digit width of total. For example, total 250 and
            // count 7 give "  7" (two spaces, then 7).
            result.Add((counter++).ToString(), "nobreak_" + count.ToString().PadLeft(total.ToString().Length), count);
            // The icon id combines the document id with the row count, so the same document shown
            // in two rows still gets two distinct ids.
            result.Add((counter++).ToString()
                , string.Format((x.Viewed) ? "<i id='eye_{0}' class='icon-eye-open' aria-hidden='true' title='Viewed'></i>" : "<i id='eye_{0}' class='' title='Viewed' aria-hidden='true'></i>", $"{x.DocumentId}_{count}")
                , x.Viewed);
            result.Add((counter++).ToString()
                , $"unclickable_<a href='javascript:void(0);' title='Add to My View List' onclick='AddDocumentToList({x.DocumentId});'><i aria-hidden='true' title='Add to View' id='viewList-{count}' class='icon-plus' data-documentid='{x.DocumentId}'></i></a>"
                , x.DocumentId);
            if (showCart)
            {
                var sb = new StringBuilder();
                sb.Append($"unclickable_<input class='btn btn-cart' type='button' value='Add to Cart' documentid='{x.DocumentId}' onclick='javascript:AddToCart({x.DocumentId})' />");
                // The hidden textarea is emitted only when the setting forbids buying unverified
                // documents; otherwise the cell holds just the button.
                if (!(Main.Instance().GetSettingValue.WebAllowPurchaseOfUnverifiedDocuments))
                {
                    sb.Append($" <textarea class='btn-cartTextArea' style='display:none; width:115px; height:55px;' textareaid='{x.DocumentId}'></textarea>");
                }

                result.Add((counter++).ToString(), sb.ToString(), x.DocumentId);
            }

            result.Add((counter++).ToString(), HttpUtility.HtmlEncode(x.Status), x.Status);
            // Buyer searches get their consideration cell from the switch below instead, so the
            // column is never added twice. The field name is "Consideration1" only when
            // Consideration1 is above zero; zero or negative falls back to "Consideration2".
            if (searchType != SearchTypeEnum.Buyer && showConsideration)
            {
                result.Add((counter++).ToString(), $"{x.ConsiderationWithValue:C}",
                    x.ConsiderationWithValue, (x.Consideration1 > 0) ? "Consideration1" : "Consideration2");
            }

            // Every branch adds exactly one cell, including the hidden placeholder in default, so
            // the number of cells does not vary with the search type.
            switch (searchType)
            {
                case SearchTypeEnum.Buyer:
                    result.Add((counter++).ToString(), x.ConsiderationWithValue.ToString("C"),
                        x.ConsiderationWithValue, (x.Consideration1 > 0) ? "Consideration1" : "Consideration2");
                    break;

                case SearchTypeEnum.Number:
                    result.Add((counter++).ToString(), HttpUtility.HtmlEncode(x.CaseNumber), x.CaseNumber);
                    break;

                case SearchTypeEnum.Parcel:
                    var appraiserlink = MvcApplication.AppraiserLink;
                    if (!string.IsNullOrWhiteSpace(appraiserlink))
                    {
                        // A link beginning with "java" is used as it is, with no placeholder
                        // substitution.
                        if (!appraiserlink.StartsWith("java"))
                        {
                            // lots of places from parsearch my want parcel id with and without '-'
                            appraiserlink = appraiserlink.Replace("[ParcelID]", x.ParcelID.NullSafeTrim());
                            // Both the bracket and the brace placeholder forms are filled in;
                            // string.Replace is case-sensitive, so only these exact spellings
                            // match.
                            appraiserlink = appraiserlink.Replace("[ParcelIDNoDashes]", x.ParcelIdNoDashes);
                            appraiserlink = appraiserlink.Replace("[ParcelIDWithDashes]", x.ParcelIdWithDashes);

                            appraiserlink = appraiserlink.Replace("{parcelid}", x.ParcelID.NullSafeTrim());
                            appraiserlink = appraiserlink.Replace("{parcelidnodash}", x.ParcelIdNoDashes);
                            appraiserlink = appraiserlink.Replace("{parcelidwithdashes}", x.ParcelIdWithDashes);
                        }

                        // The URL is attribute-encoded and the visible parcel text is HTML-encoded
                        // separately.
                        result.Add((counter++).ToString(),
                            $"<a href='{HttpUtility.HtmlAttributeEncode(appraiserlink)}' target='_blank' title='Link to Parcel'>{HttpUtility.HtmlEncode(x.ParcelID)}</a>", x.ParcelID);
                    }
                    else
                    {
                        result.Add((counter++).ToString(), HttpUtility.HtmlEncode(x.ParcelID), x.ParcelID);
                    }

                    break;

                case SearchTypeEnum.Name:
                    var name = Landmark.Domain.MainModule.Entities.Document.RemoveCommasFromName(commaReplace, x.SearchName);
                    result.Add((counter++).ToString(), HttpUtility.HtmlEncode(name), name);
                    break;

                case SearchTypeEnum.MarriageIndex:

                    // A null MarriageDate shows as blank, while the raw value becomes
                    // default(DateTime).
                    result.Add((counter++).ToString(),
                        (x.MarriageDate == null) ? "" : ((DateTime)x.MarriageDate).ToString("MM/dd/yyyy"),
                        x.MarriageDate ?? default(DateTime), "DateField5");
                    break;

                default:
                    result.Add((counter++).ToString(), "hidden_", "");
                    break;
            }

            // The name line limit is the configured maximum minus one, with a floor of 1. A
            // setting of 3 gives 2 lines; 0 or 1 gives 1.
            var numMax = Main.Instance().GetSettingValue.MaxNumberDirectOrIndirectNames() - 1;
            if (numMax < 1)
                numMax = 1;
            // The name is truncated first and HTML-encoded before newlines become separator divs,
            // so the encoding does not touch the inserted markup.
            var dName = Landmark.Domain.MainModule.Entities.Document.RemoveCommasFromName(commaReplace, x.DirectName).TruncateToMaxNumberOfNewLines(numMax, "...");
            result.Add((counter++).ToString(), HttpUtility.HtmlEncode(dName).Replace(Environment.NewLine, "<div class='nameSeperator'></div>"), dName);
            var iName = Landmark.Domain.MainModule.Entities.Document.RemoveCommasFromName(commaReplace, x.ReverseName).TruncateToMaxNumberOfNewLines(numMax, "...");
            result.Add((counter++).ToString(), HttpUtility.HtmlEncode(iName).Replace(Environment.NewLine, "<div class='nameSeperator'></div>"), iName);

            result.Add((counter++).ToString(), "nobreak_" + ((x.DisplayDate == null)
                ? ""
                : ((DateTime)x.DisplayDate).ToString("MM/dd/yyyy")), x.DisplayDate ?? default(DateTime));
            if (Main.Instance().GetSettingValue.ShowAcknowledgementDateInSearchResults)
            {
                result.Add(
                    (counter++).ToString(), "nobreak_" + ((x.AcknowledgementDate != null)
                        ? ((DateTime)x.AcknowledgementDate).ToString("MM/dd/yyyy")
                        : ""), x.AcknowledgementDate ?? default(DateTime), "AcknowledgementDate");
            }

            if (Main.Instance().GetSettingValue.WebShowSectionTownshipRangeQuarter)
            {
                var strSectionTown = string.Format("{0},{1},{2},{3}",
                    (x.Section).NullSafeTrim(),
                    (x.Township).NullSafeTrim(), (x.Range).NullSafeTrim(), (x.Quarter).NullSafeTrim());
                // Once trimmed, four empty parts leave just the three commas (length 3), and the
                // cell is then blank instead of showing ",,,".
                if (strSectionTown.Length == 3) strSectionTown = string.Empty;
                // Line breaks inside the joined value are shown as "-".
                result.Add((counter++).ToString(), "nobreak_" + HttpUtility.HtmlEncode(strSectionTown.Replace(Environment.NewLine, "-")), strSectionTown);
            }

            result.Add((counter++).ToString(), "nobreak_" + HttpUtility.HtmlEncode(x.DocumentTypeDesc), x.DocumentTypeDesc);
            result.Add((counter++).ToString(), HttpUtility.HtmlEncode(x.BookType), x.BookType);
            result.Add((counter++).ToString(), HttpUtility.HtmlEncode(x.BookFormatted), x.BookFormatted);
            result.Add((counter++).ToString(), HttpUtility.HtmlEncode(x.PageFormatted), x.PageFormatted);
            result.Add((counter++).ToString(), "nobreak_" + HttpUtility.HtmlEncode(x.ClerkFileNumber), x.ClerkFileNumber);
            if (showTown)
            {
                result.Add((counter++).ToString(), "nobreak_" + HttpUtility.HtmlEncode(x.City), x.City);
            }

            if (Main.Instance().GetSettingValue.ShowDocLinksInSearchSummary)
            {
                // Grouped results take their links from ShowDocLinksInSearchSummary; ungrouped
                // ones use _docLinksO. Both are trimmed, have newlines turned into separators and
                // are truncated to maxLinks.
                if (x.Group)
                    result.Add((counter++).ToString(),
                        "nobreak_" + x.ShowDocLinksInSearchSummary.NullSafeTrim()
                            .Replace(Environment.NewLine, "<div class='nameSeperator'></div>")
                            .SplitTruncateLinks(maxLinks), x.ShowDocLinksInSearchSummary);
                else
                    result.Add((counter++).ToString(),
                        "nobreak_" + x._docLinksO.NullSafeTrim()
                            .Replace(Environment.NewLine, "<div class='nameSeperator'></div>")
                            .SplitTruncateLinks(maxLinks), x._docLinksO);
            }

            if (Main.Instance().GetSettingValue.ShowLegalCommentinSeparateColumn)
            {
                // As with doc links, the Group flag decides between PlainLegal and _plainLegalO.
                // Here the text is HTML-encoded before the separators are inserted.
                if (x.Group)
                    result.Add((counter++).ToString(),
                        "nobreak_" + HttpUtility.HtmlEncode(x.PlainLegal.NullSafeTrim())
                            .Replace(Environment.NewLine, "<div class='nameSeperator'></div>")
                            .SplitTruncateLinks(maxLinks, "...", false, false), x.PlainLegal);
                else
                    result.Add((counter++).ToString(),
                        "nobreak_" + HttpUtility.HtmlEncode(x._plainLegalO.NullSafeTrim())
                            .Replace(Environment.NewLine, "<div class='nameSeperator'></div>")
                            .SplitTruncateLinks(maxLinks, "...", false, false), x._plainLegalO);
            }

            // The legal cell's truncation limit is the larger of numMax and maxLinks. For example,
            // numMax 2 and maxLinks 5 give 5.
            result.Add((counter++).ToString(),
                GetLegal(x).NullSafeTrim().Replace(Environment.NewLine, "<div class='nameSeperator'></div>").SplitTruncateLinks(Math.Max(numMax, maxLinks)), GetLegal(x));

            if (showLocation)
            {
                result.Add((counter++).ToString(), "nobreak_" + HttpUtility.HtmlEncode(x.Location), x.Location);
            }

            // One cell is added per recognised name, in the set's enumeration order. Names are
            // matched case-sensitively against the lowercase labels, and an unknown name is
            // skipped without using up a key.
            foreach (var b in legalSearchFieldsList)
            {
                string allLegalValue;
                string legalValue;

                switch (b)
                {
                    case "lot":
                        allLegalValue = x.Lot;
                        legalValue = x.Lot;
                        break;
                    case "block":
                        allLegalValue = x.Block;
                        legalValue = x.Block;
                        break;
                    case "unit":
                        allLegalValue = x.Unit;
                        legalValue = x.Unit;
                        break;
                    case "building":
                        allLegalValue = x.Building;
                        legalValue = x.Building;
                        break;
                    case "subdivision":
                        allLegalValue = x.Subdivision;
                        legalValue = x.Subdivision;
                        break;
                    case "section":
                        allLegalValue = x.Section;
                        legalValue = x.Section;
                        break;
                    case "township":
                        allLegalValue = x.Township;
                        legalValue = x.Township;
                        break;
                    case "range":
                        allLegalValue = x.Range;
                        legalValue = x.Range;
                        break;
                    case "quarter":
                        allLegalValue = x.Quarter;
                        legalValue = x.Quarter;
                        break;
                    case "comment":
                        allLegalValue = x.Comment;
                        legalValue = x.Comment;
                        break;
                    case "landlot":
                        allLegalValue = x.LandLot;
                        legalValue = x.LandLot;
                        break;
                    case "district":
                        allLegalValue = x.District;
                        legalValue = x.District;
                        break;
                    case "propertysection":
                        allLegalValue = x.PropertySection;
                        legalValue = x.PropertySection;
                        break;
                    default:
                        continue;
                }

                // When not showing all legal fields, the cell is still emitted but prefixed
                // "hidden_", so later keys do not change with the flag.
                result.Add((counter++).ToString(),
                    (showAllLegalFields ? "" : "hidden_") + "legalfield_" + HttpUtility.HtmlEncode(allLegalValue.NullSafeTrim())
                        .Replace(Environment.NewLine, "<div class='nameSeperator'></div>"), legalValue);
            }

            if (imageCount)
            {
                result.Add((counter++).ToString(), "nobreak_" + x.ImageCount, x.ImageCount);
            }

            // The document id is also carried as a hidden cell at the end of the positional
            // columns.
            result.Add((counter++).ToString(), "hidden_" + x.DocumentId, x.DocumentId);

            // Entries in SearchDocLink separated by "|||" are shown on separate lines; a null link
            // gives an empty hidden cell.
            result.Add((counter++).ToString(),
                "hidden_" + ((x.SearchDocLink != null)
                    ? x.SearchDocLink.Replace("|||", "<br />")
                    : ""), x.SearchDocLink);

            // DT_RowId and DT_RowClass are the named keys DataTables reads for a row's id and CSS
            // class. The id includes the row count, so repeated documents stay distinct.
            result.Add("DT_RowId", $"doc_{x.DocumentId}_{count}", x.DocumentId);
            result.Add("DT_RowClass", class2, class2);
            return result;
        }


        /// <summary>
        /// Returns the Legal text unchanged; the result grid calls it twice for the display and raw
        /// values.
        /// </summary>
        private string GetLegal(SearchResult x)
        {
            return x.Legal;
        }


        /// <summary>
        /// Call via ajax to determine whether captcha should be shown.
        /// </summary>
        [HttpPost]
        public bool ShowCaptcha()
        {
            // The session value must have been stored as an int for this unboxing cast to succeed.
            var count = 0;
            if (Session["ReCaptcha_Count"] != null)
                count = (Int32)Session["ReCaptcha_Count"];
            // True when nothing has been counted yet, when the threshold is 0, or when the count
            // has reached the threshold. With a threshold of 3: count 0 gives true, counts 1 and 2
            // give false, and count 3 or more gives true.
            return !(count != 0 && MvcApplication.ReCaptchaNumberOfSearches != 0) ||
                   !(MvcApplication.ReCaptchaNumberOfSearches > count);
        }

        #region Subdivisions
        public JsonResult Subdivisions(string searchText)
        {
            // Matching is a case-insensitive substring test via ToLower, and results are sorted by
            // text. Blank input returns an empty array instead of the whole list.
            if (!string.IsNullOrWhiteSpace(searchText))
                return Json(
                    MvcApplication.Subdivisions.Where(x => x.ListValue.ToLower().Contains(searchText.ToLower()))
                        .Select(x => new { id = x.ListValue.ToString(), text = x.ListValue })
                        .OrderBy(x => x.text).ToList());
            return Json(new object[] { });
        }
        #endregion
        public JsonResult LotStatus(string lot, string subdivision, string block)
        {
            JsonResult result = null;
            // A subdivision plus at least one of lot or block is required; otherwise the action
            // returns null.
            if (!string.IsNullOrWhiteSpace(subdivision) && ((!string.IsNullOrWhiteSpace(lot)) || !string.IsNullOrWhiteSpace(block)))
            {
                var legalFilter = new DocumentLegalSearchFilter
                {
                    SearchType = DocumentLegalSearchType.Subdivision,
                    ActiveOnly = false,
                    SubdivisionLikeSearch = false,
                    Subdivision = subdivision
                };
                if (!string.IsNullOrWhiteSpace(lot))
                    legalFilter.Lot = lot;
                if (!string.IsNullOrWhiteSpace(block))
                    legalFilter.Block = block;
                var legalLookups = Main.Instance().OrderService.GetLegalLookups(legalFilter).ToList();
                // With a block, only lookups whose block matches it ignoring case are kept.
                // Without one, only lookups whose block is blank or exactly "0" are kept.
                if (!string.IsNullOrWhiteSpace(block))
                {
                    legalLookups = legalLookups.Where(x => string.Equals(block, x.Block, StringComparison.CurrentCultureIgnoreCase)).ToList();
                }
                else
                    legalLookups = legalLookups.Where(x => string.IsNullOrWhiteSpace(x.Block) || string.Equals(x.Block, "0")).ToList();
                // When several lookups remain, the most recently modified one wins.
                var legalLookup = legalLookups.OrderByDescending(x => x.ModifyDate).FirstOrDefault();
                if (legalLookup != null)
                {
                    // The lot's status code is matched against the StringValue of the active
                    // LotStatus lookups. "sold" carries that lookup's ListValue, and "fresh" is
                    // the bool text "True" unless the code is "A".
                    var lookupList = Main.Instance().LookupRetriever.GetActiveLookups("LotStatus")
                        .FirstOrDefault(x => string.Equals(x.StringValue, legalLookup.LotStatus, StringComparison.CurrentCultureIgnoreCase));
                    if (lookupList != null)
                        result = Json(new
                        {
                            sold = lookupList.ListValue,
                            fresh = (!string.Equals(legalLookup.LotStatus, "A", StringComparison.CurrentCultureIgnoreCase)).ToString()
                        });
                }
            }
            return result;

        }
        #region User Searches
        [HttpPost]
        public void SetSessionShowAllLegalFields(bool showAll)
        {
            // Stores the client's choice in session state under "ShowAllLegalFields" for later
            // requests in the same session.
            Session["ShowAllLegalFields"] = showAll;
        }
        #endregion
        #region Find Abstract
        [HttpPost]
        public JsonResult FindAbstract(DocumentLegalSearchFilter filter)
        {
            // Empty searches are rejected: ParcelId needs a parcel id; PlatBook needs a book or a
            // page; Pls needs section, township or range; and a subdivision name of two characters
            // or fewer is too short.
            if ((filter.SearchType == DocumentLegalSearchType.ParcelId && string.IsNullOrWhiteSpace(filter.ParcelID)) ||
                (filter.SearchType == DocumentLegalSearchType.PlatBook && (string.IsNullOrWhiteSpace(filter.PlatBook) && string.IsNullOrWhiteSpace(filter.PlatPage))) ||
                (filter.SearchType == DocumentLegalSearchType.Pls && (string.IsNullOrWhiteSpace(filter.Section) && string.IsNullOrWhiteSpace(filter.Township) && string.IsNullOrWhiteSpace(filter.Range))) ||
                (filter.SearchType == DocumentLegalSearchType.Subdivision && (filter.Subdivision?.Length <= 2))
                )
            {
                return Json(null);
            }
            // These three flags are forced on server-side, overriding whatever values the posted
            // filter carried.
            filter.AbstractMode = true;
            filter.ActiveOnly = true;
            filter.SubdivisionLikeSearch = true;

            // Each legal lookup becomes an Abstract: LevyCode goes to Municipal, TextField25 to
            // Sub and TextField1 to Year. Each of its detail rows becomes one AbstractSub with its
            // lot range.
            var abstracts =
                Main.Instance().OrderService.GetLegalLookups(filter)
                    .Select(x => new Models.Search.Abstract
                    {
                        Id = x.Id,
                        Book = x.PlatBook,
                        Page = x.PlatPage,
                        Municipal = (x.LevyCode),
                        Section = x.Section,
                        Township = x.Township,
                        Range = x.Range,
                        Sub = x.TextField25,
                        Name = x.Subdivision,
                        Year = x.TextField1,
                        LotSort = x.LotSort,
                        Subs = x.DocumentLegalLookupDetails.Select(y => new AbstractSub
                        {
                            Type = y.LegalCode,
                            Group = y.LegalGroup,
                            Block = y.Block,
                            From = y.FromLot,
                            To = y.ToLot
                        }).ToList()
                    }
                    ).ToList();
            return Json(abstracts);
        }
        #endregion
    }
}
