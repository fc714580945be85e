/*
 * Builds the navigation state for one document: where it sits among its neighbours by book, page
 * and clerk file number, and by row within the search results held in session. The constructor
 * copies the document's identifiers into a new SearchFilter, runs a common-values search whose
 * result list is read by fixed position, loads the session's result list, then fills the next,
 * previous, floor and ceiling properties. Read-only properties flatten the chosen neighbour
 * results into ids, dates and strings, giving 0, null or "none" when a neighbour is absent.
 */
using Landmark.Domain.MainModule.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
namespace LandmarkWeb.Models
{
    public class DocumentNavigationModel
    {
        /// <summary>
        /// Common-values search output read by position: 0/1 feed BookFloor and BookCeiling, 2/3
        /// PageFloor and PageCeiling, 4/5 CFNFloor and CFNCeiling, 6/7 previous and next book, 8/9
        /// previous and next page, 10/11 previous and next clerk file number. Any entry may be
        /// null; a list shorter than twelve makes an indexer throw.
        /// </summary>
        private List<SearchResult> _resultsFromProcedure;
        /// <summary>
        /// Snapshot of the session entry SearchResults; RowCurrent, RowNext and RowPrev are 1-based
        /// positions in it.
        /// </summary>
        private List<ISearchResult> _results;
        public string BookCurrent { get; set; }
        public string BookTypeCurrent { get; set; }
        public string BookNext { get; set; }
        public string BookPrev { get; set; }
        public string BookFloor { get; set; }
        public string BookCeiling { get; set; }
        public string NavigationType { get; set; }
        public string PagePrev { get; set; }
        public string PageNext { get; set; }
        public string PageCurrent { get; set; }
        public string PageFloor { get; set; }
        public string PageCeiling { get; set; }
        public SearchResult PageNextSearchResult { get; set; }
        public SearchResult PagePrevSearchResult { get; set; }
        public string CFNCurrent { get; set; }
        public string CFNNext { get; set; }
        public string CFNPrev { get; set; }
        public string CFNFloor { get; set; }
        public string CFNCeiling { get; set; }
        public SearchResult CFNNextSearchResult { get; set; }
        public SearchResult CFNPrevSearchResult { get; set; }
        /// <summary>
        /// 1-based row of the current document in the session results, lowered to the list's count
        /// when it is larger.
        /// </summary>
        public int RowCurrent { get; set; }
        /// <summary>
        /// Neighbour rows are 1-based; -1 means there is no neighbour on that side.
        /// </summary>
        public int RowNext { get; set; }
        public int RowPrev { get; set; }
        /// <summary>
        /// The neighbour as stored in session; RowNextSearch holds the same object only when it is
        /// a concrete SearchResult, and the RowNext* display properties read from that one.
        /// </summary>
        public ISearchResult RowNextSearchResult { get; set; }
        public SearchResult RowNextSearch { get; set; }
        public ISearchResult RowPrevSearchResult { get; set; }
        public SearchResult RowPrevSearch { get; set; }
        /// <summary>
        /// Row display properties: a missing neighbour gives a null date and the literal text
        /// "none".
        /// </summary>
        public DateTime? RowPrevRecordDate { get { return RowPrevSearch?.RecordDate; } }
        public string RowPrevBookPage { get { return RowPrevSearch != null ? RowPrevSearch.BookPage : "none"; } }
        public string RowPrevBookType { get { return RowPrevSearch != null ? RowPrevSearch.BookType : "none"; } }
        public string RowPrevClerkFileNumber { get { return RowPrevSearch != null ? RowPrevSearch.ClerkFileNumber : "none"; } }
        public DateTime? RowNextRecordDate { get { return RowNextSearch?.RecordDate; } }
        public string RowNextBookPage { get { return RowNextSearch != null ? RowNextSearch.BookPage : "none"; } }
        public string RowNextBookType { get { return RowNextSearch != null ? RowNextSearch.BookType : "none"; } }
        public string RowNextClerkFileNumber { get { return RowNextSearch != null ? RowNextSearch.ClerkFileNumber : "none"; } }
        /// <summary>
        /// Returned as the strings "true" or "false", not as a bool.
        /// </summary>
        public string RowNextSearchResultIsNotNull { get { return RowNextSearchResult != null ? "true" : "false"; } }
        public string RowPrevSearchResultIsNotNull { get { return RowPrevSearchResult != null ? "true" : "false"; } }
        /// <summary>
        /// Neighbour document ids, 0 when there is no neighbour.
        /// </summary>
        public long RowDocumentIdNext { get { return RowNextSearchResult?.DocumentId ?? 0; } }
        public long RowDocumentIdPrev { get { return RowPrevSearchResult?.DocumentId ?? 0; } }
        public long PageDocumentIdPrev { get { return PagePrevSearchResult?.DocumentId ?? 0; } }
        public long PageDocumentIdNext { get { return PageNextSearchResult?.DocumentId ?? 0; } }
        /// <summary>
        /// Page neighbours follow the same null and "none" rule, fed from positions 8 and 9 of the
        /// procedure results.
        /// </summary>
        public DateTime? PagePrevRecordDate { get { return PagePrevSearchResult?.RecordDate; } }
        public string PagePrevBookPage { get { return PagePrevSearchResult != null ? PagePrevSearchResult.BookPage : "none"; } }
        public string PagePrevBookType { get { return PagePrevSearchResult != null ? PagePrevSearchResult.BookType : "none"; } }
        public string PagePrevClerkFileNumber { get { return PagePrevSearchResult != null ? PagePrevSearchResult.ClerkFileNumber : "none"; } }
        public DateTime? PageNextRecordDate { get { return PageNextSearchResult?.RecordDate; } }
        public string PageNextBookPage { get { return PageNextSearchResult != null ? PageNextSearchResult.BookPage : "none"; } }
        public string PageNextBookType { get { return PageNextSearchResult != null ? PageNextSearchResult.BookType : "none"; } }
        public string PageNextClerkFileNumber { get { return PageNextSearchResult != null ? PageNextSearchResult.ClerkFileNumber : "none"; } }
        /// <summary>
        /// Clerk file number neighbours follow the same rule, fed from positions 10 and 11.
        /// </summary>
        public long CFNDocumentIdPrev { get { return CFNPrevSearchResult?.DocumentId ?? 0; } }
        public long CFNDocumentIdNext { get { return CFNNextSearchResult?.DocumentId ?? 0; } }
        public DateTime? CFNPrevRecordDate { get { return CFNPrevSearchResult?.RecordDate; } }
        public string CFNPrevBookPage { get { return CFNPrevSearchResult != null ? CFNPrevSearchResult.BookPage : "none"; } }
        public string CFNPrevBookType { get { return CFNPrevSearchResult != null ? CFNPrevSearchResult.BookType : "none"; } }
        public string CFNPrevClerkFileNumber { get { return CFNPrevSearchResult != null ? CFNPrevSearchResult.ClerkFileNumber : "none"; } }
        public DateTime? CFNNextRecordDate { get { return CFNNextSearchResult?.RecordDate; } }
        public string CFNNextBookPage { get { return CFNNextSearchResult != null ? CFNNextSearchResult.BookPage : "none"; } }
        public string CFNNextBookType { get { return CFNNextSearchResult != null ? CFNNextSearchResult.BookType : "none"; } }
        public string CFNNextClerkFileNumber { get { return CFNNextSearchResult != null ? CFNNextSearchResult.ClerkFileNumber : "none"; } }
        public long DocumentIdCurrent { get; set; }
        /// <summary>
        /// Expects the session to hold SearchResults as a sequence of ISearchResult; currentRow is
        /// 1-based. Any exception, including a missing session entry or a short procedure list, is
        /// logged and leaves the model with whatever properties were already set.
        /// </summary>
        public DocumentNavigationModel(long documentId, int currentRow, HttpSessionStateBase session, string navigationType)
        {
            // A non-positive id leaves every property at its default: null strings, zero numbers
            // and NavigationType unset.
            if (documentId <= 0) return;
            try
            {
                var filter = new SearchFilter();
                NavigationType = navigationType;
                // Runs first because it fills the filter's current book type, book, page and clerk
                // file number that the search below receives.
                SetInitialValues(documentId, currentRow, filter);
                // The search type is switched to CommonValues for this one call and put back
                // afterwards.
                var expectedSearchType = filter.SearchType;
                filter.SearchType = SearchTypeEnum.CommonValues;
                _resultsFromProcedure = new CommonSearch().GetSearchResults(filter, 1, false, filter.MaxResults);
                // ToList snapshots the session sequence into a new list; a missing entry makes
                // ToList throw, which the catch logs.
                _results = ((IEnumerable<ISearchResult>)session["SearchResults"]).ToList();
                // Runs only after both lists are loaded, since each step reads one of them.
                SetNextAndPreviousValues();
                filter.SearchType = expectedSearchType;
            }
            catch (Exception ex)
            {
                MvcApplication.LogError(ex);
            }
        }
        /// <summary>
        /// Prefers the session's CurrentDocument when its id matches, avoiding a reload; otherwise
        /// fetches the full document by id. Each chained assignment writes one value into both the
        /// filter and the matching property.
        /// </summary>
        private void SetInitialValues(long documentId, int currentRow, SearchFilter filter)
        {
            var document = HttpContext.Current.Session["CurrentDocument"] as Document;
            if (document == null || document.Id != documentId)
                document = new DocumentModel().GetFullDocument(documentId);
            RowCurrent = currentRow;
            string txt;
            if (filter != null)
            {
                filter.BookTypeCodeCurrent = txt = document.BookType;
                BookTypeCurrent = txt;
                filter.BookCurrent = txt = document.BookNumber;
                BookCurrent = txt;
                filter.PageCurrent = txt = document.PageNumber;
                PageCurrent = txt;
                filter.InstrumentNumberCurrent = txt = document.ClerkFileNumber;
                CFNCurrent = txt;
            }
            else
            {
                // Without a filter all four current values become empty strings.
                PageCurrent = CFNCurrent = (BookCurrent = BookTypeCurrent = txt = string.Empty);
            }
            // DocumentIdCurrent is the loaded document's id, or 0 when none was found.
            if (document != null)
            {
                DocumentIdCurrent = document.Id;
            }
            else
            {
                DocumentIdCurrent = 0;
            }
        }
        /// <summary>
        /// A null entry at either index leaves the matching property unset.
        /// </summary>
        private void GetNextAndPreviousBooks()
        {
            if (_resultsFromProcedure[6] != null) BookPrev = _resultsFromProcedure[6].Book;
            if (_resultsFromProcedure[7] != null) BookNext = _resultsFromProcedure[7].Book;
        }
        /// <summary>
        /// The whole result is kept as well as the page, so the PagePrev* and PageNext* properties
        /// can expose its id, date, book page, type and file number.
        /// </summary>
        private void GetNextAndPreviousPages()
        {
            if (_resultsFromProcedure[8] != null)
            {
                PagePrev = _resultsFromProcedure[8].Page;
                PagePrevSearchResult = _resultsFromProcedure[8];
            }
            if (_resultsFromProcedure[9] != null)
            {
                PageNext = _resultsFromProcedure[9].Page;
                PageNextSearchResult = _resultsFromProcedure[9];
            }
        }
        /// <summary>
        /// Kept whole like the pages, for the CFNPrev* and CFNNext* properties.
        /// </summary>
        private void GetNextAndPreviousCFNs()
        {
            if (_resultsFromProcedure[10] != null)
            {
                CFNPrev = _resultsFromProcedure[10].ClerkFileNumber;
                CFNPrevSearchResult = _resultsFromProcedure[10];
            }
            if (_resultsFromProcedure[11] != null)
            {
                CFNNext = _resultsFromProcedure[11].ClerkFileNumber;
                CFNNextSearchResult = _resultsFromProcedure[11];
            }
        }
        /// <summary>
        /// Works out 1-based neighbour rows and picks their results. Example: five results and
        /// currentRow 7 lower RowCurrent to 5, so RowPrev is 4, RowNext is -1 and
        /// RowPrevSearchResult is _results[3]. With one or no result both neighbours are -1.
        /// </summary>
        private void GetNextAndPreviousRows()
        {
            if (RowCurrent > _results.Count) RowCurrent = _results.Count;
            if (_results.Count > 1)
            {
                // The first row has no previous neighbour.
                if (RowCurrent == 1)
                {
                    RowPrev = -1;
                    RowNext = RowCurrent + 1;
                }
                else if (RowCurrent == _results.Count)
                {
                    RowPrev = RowCurrent - 1;
                    RowNext = -1;
                }
                else
                {
                    RowPrev = RowCurrent - 1;
                    RowNext = RowCurrent + 1;
                }
            }
            else
            {
                RowPrev = -1;
                RowNext = -1;
            }
            // A positive row becomes a 0-based index by subtracting one.
            if (RowNext > 0)
            {
                if (RowNext > _results.Count)
                {
                    Debug.Assert(false, "TODO - must find out how this goes out of bounds");
                    RowNext = _results.Count;
                }
                RowNextSearchResult = _results[RowNext - 1];
                var result = RowNextSearchResult as SearchResult;
                // If the item is not a concrete SearchResult, RowNextSearch stays null and the
                // RowNext* display properties report no neighbour.
                if (result != null) RowNextSearch = result;
            }
            else
            {
                // Both references are cleared so every derived property reports no neighbour.
                RowNextSearchResult = null;
                RowNextSearch = null;
            }
            if (RowPrev > 0)
            {
                if (RowPrev > _results.Count)
                {
                    Debug.Assert(false, "TODO - must find out how this goes out of bounds");
                    RowPrev = 0;
                }
                RowPrevSearchResult = _results[RowPrev - 1];
                var result = RowPrevSearchResult as SearchResult;
                if (result != null) RowPrevSearch = result;
            }
            else
            {
                RowPrevSearchResult = null;
                RowPrevSearch = null;
            }
        }
        /// <summary>
        /// Lowest and highest clerk file numbers come from indexes 4 and 5.
        /// </summary>
        private void GetHighAndLowClerkFileNumbers()
        {
            if (_resultsFromProcedure[4] != null) CFNFloor = _resultsFromProcedure[4].ClerkFileNumber;
            if (_resultsFromProcedure[5] != null) CFNCeiling = _resultsFromProcedure[5].ClerkFileNumber;
        }
        /// <summary>
        /// Lowest and highest pages come from indexes 2 and 3.
        /// </summary>
        private void GetHighAndLowPages()
        {
            if (_resultsFromProcedure[2] != null) PageFloor = _resultsFromProcedure[2].Page;
            if (_resultsFromProcedure[3] != null) PageCeiling = _resultsFromProcedure[3].Page;
        }
        /// <summary>
        /// Lowest and highest books come from indexes 0 and 1.
        /// </summary>
        private void GetHighAndLowBooks()
        {
            if (_resultsFromProcedure[0] != null) BookFloor = _resultsFromProcedure[0].Book;
            if (_resultsFromProcedure[1] != null) BookCeiling = _resultsFromProcedure[1].Book;
        }
        /// <summary>
        /// Each step writes only its own properties, so their order among themselves does not
        /// change the outcome.
        /// </summary>
        private void SetNextAndPreviousValues()
        {
            GetNextAndPreviousBooks();
            GetNextAndPreviousCFNs();
            GetNextAndPreviousPages();
            GetNextAndPreviousRows();
            GetHighAndLowBooks();
            GetHighAndLowPages();
            GetHighAndLowClerkFileNumbers();
        }
    }
}
