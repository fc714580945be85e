/*
 * Turns a search form posted from the web page into a SearchFilter for the search back end and a
 * plain-English summary of what the user asked for, then stores both in session state. The single
 * private method reads site settings and the active connection, copies the fields every search
 * shares, and then switches on the search type to copy, clean and parse only the fields that type
 * uses. Each branch also picks an order clause and a ViewBag.SortColumn value for the view.
 * Controller helpers do the per-field work: StopXSiteScripting is applied to free-text criteria
 * before they reach the filter, SetDocumentTypesForFilter is given the filter and returns
 * document-type text for the summary, TownDescriptionSummary extends the summary by reference, and
 * SetFilterDates receives both dates and the filter. Nothing is returned; the outputs are the two
 * session entries and ViewBag.SortColumn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Content;
using LandmarkWeb.Models.Search;
using Newtonsoft.Json;
using PasswordSharp;
using Landmark.ServiceAgents;
using System.ServiceModel;
using static Landmark.Domain.MainModule.Entities.FilterSearch;
using Microsoft.CSharp.RuntimeBinder;
using Debug = System.Diagnostics.Debug;

namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
        /// <summary>
        /// Parse failures in the numeric fields (book type, search-like type, party type,
        /// consideration bounds) escape from this method as exceptions, because int.Parse,
        /// Int64.Parse, Decimal.Parse and Double.Parse throw on null, blank or non-numeric text.
        /// When that happens nothing is written to session, so the previous filter and summary stay
        /// in place.
        /// </summary>
        private void SetSearchFilterForInitialSearchRequest(WebSearchFilter webfilter)
        {
            // The enum value is widened to long so it fits the nullable SearchType property. The
            // switch below compares it with byte casts of the same enum, so any value with no
            // matching case falls through to default.
            long? lnSearchType = (long)webfilter.searchType;

            // Fields shared by every search type are set once here. The ampersand option comes
            // from the site settings, not from the form.
            SearchFilter filter = new SearchFilter { WebPerformingSearch = true, SearchType = lnSearchType, MaxResults = webfilter.recordCount, IncludeDefaultSearchExcludedDocTypes = webfilter.exclude, MobileHomesOnly = webfilter.mobileHomesOnly, ReturnIndexGroups = webfilter.ReturnIndexGroups, SearchWithAndOrAmpersand = Main.Instance().GetSettingValue.SearchWithAndOrAmpersand };
            // SearchGeorgiaTables is reached through the type name, so it is static state shared
            // by every filter, not a property of this request's filter. It starts from the
            // GeorgiaExport setting and is cleared unless the active connection's
            // WebUsesGeorgiaTabels text begins with t or T. For example, "True" or "t" keeps it
            // on, while "false", an empty string or null turns it off, because the
            // null-conditional yields null and null != true.
            SearchFilter.SearchGeorgiaTables = Main.Instance().GetSettingValue.GeorgiaExport; if (SearchFilter.SearchGeorgiaTables) { if (GlobalConnectionSingleton.GetInstance().ActiveConnection.WebUsesGeorgiaTabels?.StartsWith("t", StringComparison.CurrentCultureIgnoreCase) != true) { SearchFilter.SearchGeorgiaTables = false; } }
            // Convert.ToBoolean returns false for a missing (null) session entry, so town
            // filtering stays off unless the session holds a true value.
            filter.AllowTownFilter = Convert.ToBoolean(Session["ShowTownInSearch"]);
            // City is never left null: an absent town name becomes an empty string. The
            // AdvancedLegalSingleLine branch later overwrites City with its own form field.
            if (webfilter.TownName != null) filter.City = webfilter.TownName; else filter.City = string.Empty;

            // The configured instrument-number label is used in place of fixed wording in the
            // Instrument branch's summary.
            String sRedactedDocument = Main.Instance().GetSettingValue.GetInstrumentNumberLabel();

            // Each branch appends text that begins with a space, so the summary reads like 'Your
            // Book/Page Search for  Book Type "..."' with doubled spaces. The closing phrase is
            // added after the switch.
            string sUserSearchRequest = "Your ";
            // Book type ids resolve to a Code, which is stored on the filter, and a Description,
            // which is shown to the user. An id with no match gives null for both, and a null
            // prints as empty quotes in the summary.
            List<Landmark.Domain.MainModule.Entities.BookType> lstBookTypes = MvcApplication.BookTypes;
            // SearchType is a long? compared with byte constants. A null or unlisted value reaches
            // default, leaving the filter with only the shared fields and the summary with just
            // its opening and closing phrases.
            switch (filter.SearchType)
            {
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.BookPage:
                    // Handle "searchtype" 1. Old value (most likely Type/Book/Page) new value Book/Page
                    sUserSearchRequest += " Book/Page Search for ";

                    filter.SearchType = (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.BookPage;
                    // Int64.Parse throws if the form sent no book type or a non-numeric one. For
                    // bookType "3", the filter gets BookType 3 and the Code of the list entry
                    // whose Id is 3.
                    filter.BookType = Int64.Parse(webfilter.bookType);
                    filter.BookTypeDesc = lstBookTypes.FirstOrDefault(x => x.Id == filter.BookType)?.Code;
                    sUserSearchRequest += " Book Type \"" + lstBookTypes.FirstOrDefault(x => x.Id == filter.BookType)?.Description + "\",";
                    sUserSearchRequest += " Book Number \"" + webfilter.book + "\", and";
                    filter.Book = webfilter.book;
                    sUserSearchRequest += " Page Number \"" + webfilter.page + "\"";
                    filter.Page = webfilter.page;

                    // Book/page results are ordered by book, and the view receives the sort column
                    // value paired with that order.
                    filter.OrderByClause = "Book";
                    ViewBag.SortColumn = 7;
                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.CaseNumber:
                    // The setting changes only the wording of the summary. Both labels lead to the
                    // same CaseNumber criterion below.
                    if (Main.Instance().GetSettingValue.ReLabelCaseNumberSearchExciseNumberSearch)
                    {
                        sUserSearchRequest += " Excise Number Search for ";
                        sUserSearchRequest += " Excise Number \"" + webfilter.caseNumber + "\",";
                    }
                    else
                    {
                        sUserSearchRequest += " Case Number Search for ";
                        sUserSearchRequest += " Case Number \"" + webfilter.caseNumber + "\",";
                    }

                    // SetDocumentTypesForFilter receives the filter as well as the raw doc type
                    // text, and its return value is quoted into the summary.
                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\", ";
                    // The summary above shows the raw case number, while the filter receives the
                    // value returned by StopXSiteScripting.
                    filter.CaseNumber = StopXSiteScripting(webfilter.caseNumber);
                    // int.Parse throws on a blank or non-numeric searchLikeType. The integer is
                    // cast to SearchLikeTypeEnum without a range check, so an undefined number is
                    // stored as is.
                    filter.SearchLikeType = (Landmark.Domain.MainModule.Entities.SearchLikeTypeEnum)int.Parse(webfilter.searchLikeType);

                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);
                    // A null date prints as empty quotes because the null-conditional yields null.
                    // ToShortDateString uses the current culture's short date pattern.
                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    // Dates reach the filter through SetFilterDates, which is given the filter.
                    // Every branch except BookPage, Instrument and default calls it.
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    filter.OrderByClause = "CaseNumber";
                    ViewBag.SortColumn = 3;
                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.Consideration:
                    sUserSearchRequest += " Consideration Search for ";

                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\",";
                    // Decimal.Parse throws on a blank lower bound, so the form has to send a
                    // number here, such as "0".
                    filter.LowConsideration = Decimal.Parse(webfilter.lowerBound);
                    sUserSearchRequest += " Lower Bound \"" + webfilter.lowerBound + "\",";

                    // The upper bound is applied only when it is positive. "0" or "-10" leaves
                    // HighConsideration at whatever SearchFilter starts with, while "250000" sets
                    // it to 250000. The summary shows the upper bound text either way, and
                    // Double.Parse throws on a blank value just as Decimal.Parse does.
                    if (Double.Parse(webfilter.upperBound) > 0)
                        filter.HighConsideration = Decimal.Parse(webfilter.upperBound);
                    sUserSearchRequest += " Upper Bound \"" + webfilter.upperBound + "\",";

                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);
                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);
                    // Consideration searches are ordered by the Consideration1 clause and share
                    // their sort column value with the case, parcel and legal searches.
                    filter.OrderByClause = "Consideration1";
                    ViewBag.SortColumn = 3;

                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.Document:
                    // Handle "searchtype" 4....Document Search
                    sUserSearchRequest += " Document Search for";
                    // A document search has no key field of its own; document types, town and
                    // dates make up the whole criterion.
                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\",";
                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);
                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    filter.OrderByClause = "DirectName";
                    ViewBag.SortColumn = 6;

                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.Instrument:
                    // The configured label names the search in the summary.
                    sUserSearchRequest += $" {sRedactedDocument} Search for";
                    filter.SearchType = (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.Instrument;
                    filter.SearchLikeType = (Landmark.Domain.MainModule.Entities.SearchLikeTypeEnum)int.Parse(webfilter.searchLikeType);
                    filter.InstrumentNumber = StopXSiteScripting(webfilter.instrumentNumber);
                    // In this interpolated string \\ is an escaped backslash, so the value
                    // returned by StopXSiteScripting appears between backslashes, e.g. \12345\,
                    // rather than between the quotes the other branches use.
                    sUserSearchRequest += $" {sRedactedDocument} \\{filter.InstrumentNumber}\\";
                    // Book type is reset first, so a blank or unparseable bookType leaves 0 and no
                    // code. The BookPage and Name branches instead throw on the same input.
                    filter.BookType = 0;
                    filter.BookTypeDesc = null;
                    if (!string.IsNullOrWhiteSpace(webfilter.bookType))
                    {
                        Int32 iDocTypeId;

                        // TryParse accepts only text that fits an Int32. "7" sets BookType 7 and
                        // looks up its Code, while "abc" or an empty field keeps 0.
                        if (Int32.TryParse(webfilter.bookType, out iDocTypeId))
                        {
                            filter.BookType = iDocTypeId;
                            filter.BookTypeDesc = MvcApplication.BookTypes.FirstOrDefault(x => x.Id == filter.BookType)?.Code;
                        }
                    }
                    // Only a positive book type turns on IncludeBookTypeWithInstrumentSearch and
                    // adds the book type phrase to the summary. A parsed negative number stays in
                    // BookType, but the flag is left false.
                    if (filter.BookType > 0)
                    {
                        filter.IncludeBookTypeWithInstrumentSearch = true;
                        sUserSearchRequest += " and specific book type ";
                    }
                    else
                        filter.IncludeBookTypeWithInstrumentSearch = false;

                    // Instrument searches are ordered by ClerkFileNumber.
                    filter.OrderByClause = "ClerkFileNumber";
                    ViewBag.SortColumn = 12;
                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.Name:
                    // Handle "searchtype" 0..... Name Search
                    sUserSearchRequest += " Name Search for";


                    //Set Selected Names/Name IDs
                    List<string> selected = null;
                    List<string> SelectedNames = null;
                    // Selected ids and names arrive as single strings joined by "|||". Splitting
                    // with RemoveEmptyEntries drops blanks, so "12|||34|||" yields ["12", "34"]
                    // and "|||" alone yields an empty list, while a null field leaves the list
                    // null.
                    if (webfilter.selectedNamesIds != null)
                    {
                        selected = webfilter.selectedNamesIds.Split(new[] { "|||" },
                                                                        StringSplitOptions.RemoveEmptyEntries)
                                                            .ToList();
                    }
                    if (webfilter.selectedNames != null)
                    {

                        SelectedNames = webfilter.selectedNames.Split(new[] { "|||" },
                                                                    StringSplitOptions.RemoveEmptyEntries)
                                                                .ToList();
                    }

                    // Both lists are assigned even when null, replacing anything the filter held
                    // for them.
                    filter.SelectedNames = selected;
                    filter.SelectedNamesNames = SelectedNames;

                    // The summary quotes the cleaned name rather than the raw form value.
                    filter.FullName = StopXSiteScripting(webfilter.name);
                    sUserSearchRequest += " Name \"" + filter.FullName + "\",";
                    // Party type is parsed before the switch below relies on it; int.Parse throws
                    // on blank input.
                    filter.SearchPartyType =  (Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum)int.Parse(webfilter.type);
                    filter.BookType = Int64.Parse(webfilter.bookType);
                    // List.Find returns the same first match that FirstOrDefault gives in the
                    // BookPage branch. Int64.Parse just above throws if the name form sent no book
                    // type.
                    filter.BookTypeDesc = lstBookTypes.Find(x => x.Id == filter.BookType)?.Code;
                    sUserSearchRequest += " Book Type \"" + lstBookTypes.Find(x => x.Id == filter.BookType)?.Description + "\",";
                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\",";

                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);
                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    // Both and DirectName share the direct-name order. A party type value with no
                    // case here leaves OrderByClause and ViewBag.SortColumn unset by this method.
                    switch (filter.SearchPartyType)
                    {
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.Both:
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.DirectName:
                            filter.OrderByClause = "DirectName";
                            ViewBag.SortColumn = 3;
                            break;
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.ReverseName:
                            filter.OrderByClause = "ReverseName";
                            ViewBag.SortColumn = 4;
                            break;
                    }

                    // The search-like type is parsed last in this branch. A bad value therefore
                    // throws only after the other fields are set on a filter that is then never
                    // stored.
                    filter.SearchLikeType = (Landmark.Domain.MainModule.Entities.SearchLikeTypeEnum)int.Parse(webfilter.searchLikeType);
                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.Marriage:

                    // A marriage search uses the name and party type like a name search, but reads
                    // no book type or selected names.
                    sUserSearchRequest += " Marriage Search for";
                    filter.FullName = StopXSiteScripting(webfilter.name);
                    sUserSearchRequest += " Marriage \"" + filter.FullName + "\",";
                    filter.SearchPartyType = (Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum)int.Parse(webfilter.type);

                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\",";

                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);

                    var searchBeginDate = string.Empty;
                    var searchEndDate = string.Empty;

                    // Dates are dropped only when both match the defaults: begin equals
                    // GetDefaultBeginDate().Date and end equals today's date. DateTime.CompareTo
                    // with a boxed null returns nonzero, and a time-of-day part also breaks
                    // equality, so in either case dates stay in use.
                    if (LandmarkWeb.Content.Misc.Misc.GetDefaultBeginDate().Date.CompareTo(webfilter.beginDate) == 0 && DateTime.Now.Date.CompareTo(webfilter.endDate) == 0)
                        filter.DoNotUseDates = true;
                    else
                        filter.DoNotUseDates = false;

                    // The summary shows *Oldest for the default begin date and *Today for today's
                    // end date instead of the dates themselves. The two checks are independent, so
                    // a default begin with a custom end prints *Oldest and then the end date.
                    if (LandmarkWeb.Content.Misc.Misc.GetDefaultBeginDate().Date.CompareTo(webfilter.beginDate) == 0)
                        searchBeginDate = " Begin Date *Oldest,";
                    else
                        searchBeginDate = " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";

                    if (DateTime.Now.Date.CompareTo(webfilter.endDate) == 0)
                        searchEndDate = " and End Date *Today, ";
                    else
                        searchEndDate = " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";

                    sUserSearchRequest += searchBeginDate;
                    sUserSearchRequest += searchEndDate;

                    // SetFilterDates is called even when DoNotUseDates is true, so the filter
                    // carries the dates alongside the flag.
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    // Only the exact lowercase string "true" selects the marriage date; "True",
                    // null or anything else gives false.
                    filter.UseMarriageDate = webfilter.MarriageDateInsteadOfRecordDate == "true" ? true : false;
                    // UseCreateDate is set for every marriage search, whatever the form sends.
                    filter.UseCreateDate = true;

                    // Both and DirectName are separate cases here but give the same order and sort
                    // column; any other party type leaves both unset.
                    switch (filter.SearchPartyType)
                    {
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.Both:
                            filter.OrderByClause = "DirectName";
                            ViewBag.SortColumn = 3;
                            break;
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.DirectName:
                            filter.OrderByClause = "DirectName";
                            ViewBag.SortColumn = 3;
                            break;
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.ReverseName:
                            filter.OrderByClause = "ReverseName";
                            ViewBag.SortColumn = 4;
                            break;
                    }

                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.ParcelID:
                    // Handle "searchtype" 7.... ParcelId Search
                    sUserSearchRequest += " Parcel ID Search for ";
                    // The summary shows the parcel id as typed, while the filter gets the
                    // StopXSiteScripting result.
                    sUserSearchRequest += " Parcel ID \"" + webfilter.parcelId + "\",";
                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\",";
                    filter.ParcelID = StopXSiteScripting(webfilter.parcelId);
                    filter.SearchLikeType = (Landmark.Domain.MainModule.Entities.SearchLikeTypeEnum)int.Parse(webfilter.searchLikeType);

                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);
                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    filter.OrderByClause = "ParcelID";
                    ViewBag.SortColumn = 3;
                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.DateRange:
                    // Handle "searchtype" 6....
                    sUserSearchRequest += " Date Range Search for";

                    // A date range search has no document type or key field; town and dates make
                    // up the whole criterion. The begin date text here has no trailing comma.
                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);

                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\"";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    // Date range results are ordered by RecordDate.
                    filter.OrderByClause = "RecordDate";
                    ViewBag.SortColumn = 5;
                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.Legal:
                    // Handle "searchtype" 2.... Odd... Legal Search
                    sUserSearchRequest += " Legal Search for ";
                    // The summary quotes the raw legal text.
                    sUserSearchRequest += " Legal \"" + webfilter.legal + "\",";
                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\", ";
                    // The filter receives the cleaned legal text, which is then matched according
                    // to the parsed search-like type.
                    filter.Legal = StopXSiteScripting(webfilter.legal);
                    filter.SearchLikeType = (Landmark.Domain.MainModule.Entities.SearchLikeTypeEnum)int.Parse(webfilter.searchLikeType);

                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);
                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    filter.OrderByClause = "DirectName";
                    ViewBag.SortColumn = 3;
                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.AdvancedLegalSingleLine:

                    sUserSearchRequest += " Legal Doc Search for";
                    // SetDocumentTypesForFilter is called with the filter, as in the other
                    // branches.
                    string docTypeDescription = SetDocumentTypesForFilter(webfilter.doctype, filter);

                    // Only fields with text are named in the summary, each as a label and its raw
                    // value followed by a comma, in this fixed order. For example, Lot "5" and
                    // Block "B" give ' Lot "5", Block "B",'.
                    if (!webfilter.Lot.IsEmpty())
                        sUserSearchRequest += " Lot \"" + webfilter.Lot + "\",";
                    if (!webfilter.Block.IsEmpty())
                        sUserSearchRequest += " Block \"" + webfilter.Block + "\",";
                    if (!webfilter.Unit.IsEmpty())
                        sUserSearchRequest += " Unit \"" + webfilter.Unit + "\",";
                    if (!webfilter.Building.IsEmpty())
                        sUserSearchRequest += " Building \"" + webfilter.Building + "\",";
                    if (!webfilter.Subdivision.IsEmpty())
                        sUserSearchRequest += " Subdivision \"" + webfilter.Subdivision + "\",";
                    if (!webfilter.Comment.IsEmpty())
                        sUserSearchRequest += " Comment \"" + webfilter.Comment + "\",";
                    if (!webfilter.Section.IsEmpty())
                        sUserSearchRequest += " Section \"" + webfilter.Section + "\",";
                    if (!webfilter.Township.IsEmpty())
                        sUserSearchRequest += " Township \"" + webfilter.Township + "\",";
                    if (!webfilter.Range.IsEmpty())
                        sUserSearchRequest += " Range \"" + webfilter.Range + "\",";
                    if (!webfilter.Description.IsEmpty())
                        sUserSearchRequest += " Description \"" + webfilter.Description + "\",";
                    if (!webfilter.AddressLine1.IsEmpty())
                        sUserSearchRequest += " AddressLine1 \"" + webfilter.AddressLine1 + "\",";
                    if (!webfilter.AddressLine2.IsEmpty())
                        sUserSearchRequest += " AddressLine2 \"" + webfilter.AddressLine2 + "\",";
                    if (!webfilter.StreetNumber.IsEmpty())
                        sUserSearchRequest += " StreetNumber \"" + webfilter.StreetNumber + "\",";
                    if (!webfilter.StreetName.IsEmpty())
                        sUserSearchRequest += " StreetName \"" + webfilter.StreetName + "\",";
                    if (!webfilter.StreetSuffix.IsEmpty())
                        sUserSearchRequest += " StreetSuffix \"" + webfilter.StreetSuffix + "\",";
                    if (!webfilter.StreetDirection.IsEmpty())
                        sUserSearchRequest += " StreetDirection \"" + webfilter.StreetDirection + "\",";
                    if (!webfilter.City.IsEmpty())
                        sUserSearchRequest += " City \"" + webfilter.City + "\",";
                    if (!webfilter.State.IsEmpty())
                        sUserSearchRequest += " State \"" + webfilter.State + "\",";
                    if (!webfilter.Zip.IsEmpty())
                        sUserSearchRequest += " Zip \"" + webfilter.Zip + "\",";
                    if (!webfilter.PlatBook.IsEmpty())
                        sUserSearchRequest += " PlatBook \"" + webfilter.PlatBook + "\",";
                    if (!webfilter.PlatPage.IsEmpty())
                        sUserSearchRequest += " PlatPage \"" + webfilter.PlatPage + "\",";
                    if (!webfilter.FolioNumber.IsEmpty())
                        sUserSearchRequest += " FolioNumber \"" + webfilter.FolioNumber + "\",";
                    if (!webfilter.FolioType.IsEmpty())
                        sUserSearchRequest += " FolioType \"" + webfilter.FolioType + "\",";
                    if (!webfilter.Period.IsEmpty())
                        sUserSearchRequest += " Period \"" + webfilter.Period + "\",";
                    if (!webfilter.Week.IsEmpty())
                        sUserSearchRequest += " Week \"" + webfilter.Week + "\",";
                    if (!webfilter.Apt.IsEmpty())
                        sUserSearchRequest += " Apt \"" + webfilter.Apt + "\",";
                    if (!webfilter.Phase.IsEmpty())
                        sUserSearchRequest += " Phase \"" + webfilter.Phase + "\",";
                    if (!webfilter.LandLot.IsEmpty())
                        sUserSearchRequest += " LandLot \"" + webfilter.LandLot + "\",";
                    if (!webfilter.District.IsEmpty())
                        sUserSearchRequest += " District \"" + webfilter.District + "\",";
                    if (!webfilter.PropertySection.IsEmpty())
                        sUserSearchRequest += " PropertySection \"" + webfilter.PropertySection + "\",";
                    if (!webfilter.Condo.IsEmpty())
                        sUserSearchRequest += " Condo \"" + webfilter.Condo + "\",";
                    if (!webfilter.SubID.IsEmpty())
                        sUserSearchRequest += " SubID \"" + webfilter.SubID + "\",";
                    if (!webfilter.legal.IsEmpty())
                        sUserSearchRequest += " Legal \"" + webfilter.legal + "\",";
                    // The lowercase properties follow the same rule, and their summary labels are
                    // written in Pascal case, e.g. levycode shows as LevyCode.
                    if (!webfilter.quarter.IsEmpty()) sUserSearchRequest += " Quarter \"" + webfilter.quarter + "\",";
                    if (!webfilter.jurisdiction.IsEmpty()) sUserSearchRequest += " Jurisdiction \"" + webfilter.jurisdiction + "\",";
                    if (!webfilter.levycode.IsEmpty()) sUserSearchRequest += " LevyCode \"" + webfilter.levycode + "\",";
                    if (!webfilter.shortplatnumber.IsEmpty()) sUserSearchRequest += " ShortPlatNumber \"" + webfilter.shortplatnumber + "\",";
                    if (!webfilter.rightofway.IsEmpty()) sUserSearchRequest += " RightOfWay \"" + webfilter.rightofway + "\",";
                    if (!webfilter.easement.IsEmpty()) sUserSearchRequest += " Easement \"" + webfilter.easement + "\",";
                    if (!webfilter.ownername.IsEmpty()) sUserSearchRequest += " OwnerName \"" + webfilter.ownername + "\",";
                    if (!webfilter.legaltitle.IsEmpty()) sUserSearchRequest += " LegalTitle \"" + webfilter.legaltitle + "\",";
                    if (!webfilter.owneraddress1.IsEmpty()) sUserSearchRequest += " OwnerAddress1 \"" + webfilter.owneraddress1 + "\",";
                    if (!webfilter.owneraddress2.IsEmpty()) sUserSearchRequest += " OwnerAddress2 \"" + webfilter.owneraddress2 + "\",";
                    if (!webfilter.ownerstreetnumber.IsEmpty()) sUserSearchRequest += " OwnerStreetNumber \"" + webfilter.ownerstreetnumber + "\",";
                    if (!webfilter.ownerstreetname.IsEmpty()) sUserSearchRequest += " OwnerStreetName \"" + webfilter.ownerstreetname + "\",";
                    if (!webfilter.ownerstreetsuffix.IsEmpty()) sUserSearchRequest += " OwnerStreetSuffix \"" + webfilter.ownerstreetsuffix + "\",";
                    if (!webfilter.ownerstreetdirection.IsEmpty()) sUserSearchRequest += " OwnerStreetDirection \"" + webfilter.ownerstreetdirection + "\",";
                    if (!webfilter.ownercity.IsEmpty()) sUserSearchRequest += " OwnerCity \"" + webfilter.ownercity + "\",";
                    if (!webfilter.ownerstate.IsEmpty()) sUserSearchRequest += " OwnerState \"" + webfilter.ownerstate + "\",";
                    if (!webfilter.ownerzip.IsEmpty()) sUserSearchRequest += " OwnerZip \"" + webfilter.ownerzip + "\",";
                    if (!webfilter.textfield1.IsEmpty()) sUserSearchRequest += " TextField1 \"" + webfilter.textfield1 + "\",";
                    if (!webfilter.textfield2.IsEmpty()) sUserSearchRequest += " TextField2 \"" + webfilter.textfield2 + "\",";
                    if (!webfilter.textfield3.IsEmpty()) sUserSearchRequest += " TextField3 \"" + webfilter.textfield3 + "\",";
                    if (!webfilter.textfield4.IsEmpty()) sUserSearchRequest += " TextField4 \"" + webfilter.textfield4 + "\",";
                    if (!webfilter.textfield5.IsEmpty()) sUserSearchRequest += " TextField5 \"" + webfilter.textfield5 + "\",";

                    // Exact quarter matching defaults to on. A non-empty value goes through
                    // Convert.ToBoolean, which accepts "true" or "false" in any letter case and
                    // throws FormatException for anything else.
                    filter.ExactQuarterSearch = true;
                    if (!webfilter.ExactQuarterSearch.IsEmpty())
                        filter.ExactQuarterSearch = Convert.ToBoolean(webfilter.ExactQuarterSearch);

                    // Every property field is copied through StopXSiteScripting whether or not it
                    // has text, so empty form fields reach the filter as whatever that helper
                    // returns for them.
                    filter.Lot = StopXSiteScripting(webfilter.Lot);
                    filter.Block = StopXSiteScripting(webfilter.Block);
                    filter.Unit = StopXSiteScripting(webfilter.Unit);
                    filter.Building = StopXSiteScripting(webfilter.Building);
                    filter.Subdivision = StopXSiteScripting(webfilter.Subdivision);
                    filter.Comment = StopXSiteScripting(webfilter.Comment);
                    filter.Section = StopXSiteScripting(webfilter.Section);
                    filter.Township = StopXSiteScripting(webfilter.Township);
                    filter.Range = StopXSiteScripting(webfilter.Range);
                    filter.Description = StopXSiteScripting(webfilter.Description);
                    filter.AddressLine1 = StopXSiteScripting(webfilter.AddressLine1);
                    filter.AddressLine2 = StopXSiteScripting(webfilter.AddressLine2);
                    filter.StreetNumber = StopXSiteScripting(webfilter.StreetNumber);
                    filter.StreetName = StopXSiteScripting(webfilter.StreetName);
                    filter.StreetSuffix = StopXSiteScripting(webfilter.StreetSuffix);
                    filter.StreetDirection = StopXSiteScripting(webfilter.StreetDirection);
                    // This replaces the City set from TownName before the switch, and this branch
                    // makes no TownDescriptionSummary call.
                    filter.City = StopXSiteScripting(webfilter.City);
                    filter.State = StopXSiteScripting(webfilter.State);
                    filter.Zip = StopXSiteScripting(webfilter.Zip);
                    filter.PlatBook = StopXSiteScripting(webfilter.PlatBook);
                    filter.PlatPage = StopXSiteScripting(webfilter.PlatPage);
                    filter.FolioNumber = StopXSiteScripting(webfilter.FolioNumber);
                    filter.FolioType = StopXSiteScripting(webfilter.FolioType);
                    filter.Period = StopXSiteScripting(webfilter.Period);
                    filter.Week = StopXSiteScripting(webfilter.Week);
                    filter.Apt = StopXSiteScripting(webfilter.Apt);
                    filter.Phase = StopXSiteScripting(webfilter.Phase);
                    filter.LandLot = StopXSiteScripting(webfilter.LandLot);
                    filter.District = StopXSiteScripting(webfilter.District);
                    filter.PropertySection = StopXSiteScripting(webfilter.PropertySection);
                    filter.Condo = StopXSiteScripting(webfilter.Condo);
                    filter.SubID = StopXSiteScripting(webfilter.SubID);
                    filter.Legal = StopXSiteScripting(webfilter.legal);
                    filter.Quarter = StopXSiteScripting(webfilter.quarter);
                    filter.Jurisdiction = StopXSiteScripting(webfilter.jurisdiction);
                    filter.LevyCode = StopXSiteScripting(webfilter.levycode);
                    filter.ShortPlatNumber = StopXSiteScripting(webfilter.shortplatnumber);
                    filter.RightOfWay = StopXSiteScripting(webfilter.rightofway);
                    filter.Easement = StopXSiteScripting(webfilter.easement);
                    filter.OwnerName = StopXSiteScripting(webfilter.ownername);
                    filter.LegalTitle = StopXSiteScripting(webfilter.legaltitle);
                    filter.OwnerAddress1 = StopXSiteScripting(webfilter.owneraddress1);
                    filter.OwnerAddress2 = StopXSiteScripting(webfilter.owneraddress2);
                    filter.OwnerStreetNumber = StopXSiteScripting(webfilter.ownerstreetnumber);
                    filter.OwnerStreetName = StopXSiteScripting(webfilter.ownerstreetname);
                    filter.OwnerStreetSuffix = StopXSiteScripting(webfilter.ownerstreetsuffix);
                    filter.OwnerStreetDirection = StopXSiteScripting(webfilter.ownerstreetdirection);
                    filter.OwnerCity = StopXSiteScripting(webfilter.ownercity);
                    filter.OwnerState = StopXSiteScripting(webfilter.ownerstate);
                    filter.OwnerZip = StopXSiteScripting(webfilter.ownerzip);
                    filter.TextField1 = StopXSiteScripting(webfilter.textfield1);
                    filter.TextField2 = StopXSiteScripting(webfilter.textfield2);
                    filter.TextField3 = StopXSiteScripting(webfilter.textfield3);
                    filter.TextField4 = StopXSiteScripting(webfilter.textfield4);
                    filter.TextField5 = StopXSiteScripting(webfilter.textfield5);

                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    // Dates are applied after all property fields, as in the other branches that
                    // use SetFilterDates.
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    // Advanced legal searches are ordered by direct name, like the Document and
                    // Legal searches.
                    filter.OrderByClause = "DirectName";
                    ViewBag.SortColumn = 3;
                    break;

                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.QuickSearch:
                    // Quick search is rewritten to the Name search type before the filter is
                    // stored, so the stored filter reports Name. Selected names, book type and
                    // search-like type are not set in this branch.
                    filter.SearchType = (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.Name;

                    sUserSearchRequest += " Quick Search for";
                    filter.FullName = StopXSiteScripting(webfilter.name);
                    sUserSearchRequest += " Name \"" + filter.FullName + "\",";
                    filter.SearchPartyType = (Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum)int.Parse(webfilter.type);
                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\",";

                    TownDescriptionSummary(ref sUserSearchRequest, webfilter.TownName);
                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    // The same party-type rule as the marriage search picks the order; an unlisted
                    // party type leaves both unset.
                    switch (filter.SearchPartyType)
                    {
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.Both:
                            filter.OrderByClause = "DirectName";
                            ViewBag.SortColumn = 3;
                            break;
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.DirectName:
                            filter.OrderByClause = "DirectName";
                            ViewBag.SortColumn = 3;
                            break;
                        case Landmark.Domain.MainModule.Entities.SearchPartyTypeEnum.ReverseName:
                            filter.OrderByClause = "ReverseName";
                            ViewBag.SortColumn = 4;
                            break;
                    }
                    break;
                case (Byte)Landmark.Domain.MainModule.Entities.SearchTypeEnum.AbstractSearch:
                    // An abstract search has no town summary; it narrows by document types, dates
                    // and the legal lookup fields below.
                    sUserSearchRequest += " Abstract Search ";
                    sUserSearchRequest += " Document Types \"" + SetDocumentTypesForFilter(webfilter.doctype, filter) + "\",";
                    sUserSearchRequest += " Begin Date \"" + webfilter.beginDate?.ToShortDateString() + "\",";
                    sUserSearchRequest += " and End Date \"" + webfilter.endDate?.ToShortDateString() + "\" ";
                    SetFilterDates(webfilter.beginDate, webfilter.endDate, filter);

                    // The legal lookup id is copied in every abstract search.
                    filter.DocumentLegalLookupId = webfilter.legallookupid;
                    // The master recording flag takes precedence: when it is set, none of the
                    // legal range fields are copied. When it is off and all-listings is also off,
                    // group, block, code and the lot range are copied. With all-listings on, only
                    // the lookup id, document types and dates narrow the search.
                    if (webfilter.abstractmasterrecording)
                    {
                        filter.DocumentLegalMasterRecordings = true;
                    }
                    else if (!webfilter.abstractallistings)
                    {
                        filter.DocumentLegalGroup = webfilter.legalgroup;
                        filter.DocumentLegalBlock = webfilter.legalblock;
                        filter.DocumentLegalLegalCode = webfilter.legalcode;
                        filter.DocumentLegalFromLot = webfilter.legalfromlot;
                        filter.DocumentLegalToLot = webfilter.legaltolot;
                    }

                    // No OrderByClause is set for abstract searches, so the filter keeps whatever
                    // value it started with.
                    ViewBag.SortColumn = 3;
                    break;
                // Unlisted search types add nothing to the filter or the summary.
                default:
                    break;
            }
            // Every path that reaches this point, default included, ends the summary with this
            // phrase.
            sUserSearchRequest += " returned the following results:";
            // The new filter and summary replace any earlier values under these session keys. The
            // stored filter is a new instance, but SearchGeorgiaTables is static and shared with
            // filters already in other sessions.
            Session["SearchFilter"] = filter;
            Session["SearchDescriptionForUser"] = sUserSearchRequest;
        }

    }
}
