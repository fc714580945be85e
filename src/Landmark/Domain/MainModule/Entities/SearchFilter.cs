/*
 * Carries the criteria of one document search from the web forms to the search service, and brings
 * the paging results back on the same object. The kind of search is stored once, in
 * SearchFilterItem's SearchTypeEnum property, and the filter's own SearchType exposes it through
 * SearchTypeValue. That lets a posted number, an enum member and a long for numeric switch labels
 * all convert to and from the same value. The constructor gives only the four lists a value, so an
 * unset number is 0, an unset nullable date or amount is null, and every flag starts false.
 */
using System;
using System.Collections.Generic;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Everything a document search can be asked for: the kind of search (SearchType), the fields it
    /// filters on, paging (MaxResults, FetchPage, PageIndex) and what the search reports back
    /// (TotalCount, TotalRecordsReturnedForPaging, ExistsMoreResults). Unset text fields are null.
    /// </summary>
    public class SearchFilter : SearchFilterItem
    {
        /// <summary>
        /// Only the four lists are created, so callers can Add to DocumentIDs, DocTypeIds,
        /// SelectedNames and SelectedNamesNames without a null check; every string field still
        /// starts as null.
        /// </summary>
        public SearchFilter()
        {
            // A setter can replace any of these lists with null afterwards, so the empty list is
            // only a guarantee right after construction.
            DocumentIDs = new List<long>();
            DocTypeIds = new List<long>();
            SelectedNames = new List<string>();
            SelectedNamesNames = new List<string>();
        }

        /// <summary>
        /// When set, searches read the Georgia tables. Static: shared by every filter in the process.
        /// </summary>
        public static bool SearchGeorgiaTables { get; set; }

        /// <summary>
        /// The kind of search. The web forms hand it over as a number (byte or long?), the code
        /// compares it with SearchTypeEnum; SearchTypeValue converts both ways.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public new SearchTypeValue SearchType
        {
            // The value is read from the base property, so code that holds the object as a
            // SearchFilterItem sees the same search type; the implicit conversion wraps the enum
            // member.
            get { return base.SearchType; }
            // Assigning a byte or a long? converts through SearchTypeValue first, and the result
            // is stored back as a plain SearchTypeEnum; for example, 7 stores ParcelID and null
            // stores Name.
            set { base.SearchType = value; }
        }

        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public bool AllowTownFilter { get; set; }
        public string Apt { get; set; }
        public string Block { get; set; }
        public string Book { get; set; }
        public string BookCurrent { get; set; }
        /// <summary>
        /// This is a long rather than a nullable, so a filter without a book type carries 0 here.
        /// </summary>
        public long BookType { get; set; }
        public string BookTypeCode { get; set; }
        public string BookTypeCodeCurrent { get; set; }
        public string BookTypeDesc { get; set; }
        public string Building { get; set; }
        public string CaseNumber { get; set; }
        public string City { get; set; }
        public string Comment { get; set; }
        public string Condo { get; set; }
        public long CurrentDocumentId { get; set; }
        public string Description { get; set; }
        public string District { get; set; }
        /// <summary>
        /// This list starts empty. An empty list and a null one are different states for code that
        /// reads it.
        /// </summary>
        public List<long> DocTypeIds { get; set; }
        public string DocTypesToExclude { get; set; }
        public List<long> DocumentIDs { get; set; }
        public string DocumentLegalBlock { get; set; }
        public string DocumentLegalFromLot { get; set; }
        public string DocumentLegalGroup { get; set; }
        public string DocumentLegalLegalCode { get; set; }
        public long DocumentLegalLookupId { get; set; }
        public bool DocumentLegalMasterRecordings { get; set; }
        public string DocumentLegalToLot { get; set; }
        public bool DoNotUseDates { get; set; }
        public string Easement { get; set; }
        /// <summary>
        /// StartDate and EndDate are nullable, so a range can be open at either end; DoNotUseDates
        /// is a separate flag and does not clear them.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public bool ExactQuarterSearch { get; set; }
        /// <summary>
        /// The search sets this, together with TotalCount and TotalRecordsReturnedForPaging, on the
        /// filter it was given, so the caller reads the answer back from the same object.
        /// </summary>
        public bool ExistsMoreResults { get; set; }
        /// <summary>
        /// FetchPage, PageIndex and MaxResults are plain ints, so an untouched filter asks for
        /// index 0 with a limit of 0; callers set them before paging.
        /// </summary>
        public int FetchPage { get; set; }
        public string FolioNumber { get; set; }
        public string FolioType { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// HighConsideration and LowConsideration are nullable, so a missing bound stays null
        /// rather than becoming 0.
        /// </summary>
        public decimal? HighConsideration { get; set; }
        public bool IncludeBookTypeWithInstrumentSearch { get; set; }
        public bool IncludeDefaultSearchExcludedDocTypes { get; set; }
        public bool IncludeDeletedNames { get; set; }
        public bool IncludeNicknames { get; set; }
        public bool IncludePendingDocuments { get; set; }
        public bool IncludeVoidedDocuments { get; set; }
        public string InstrumentNumber { get; set; }
        public string InstrumentNumberCurrent { get; set; }
        public string Jurisdiction { get; set; }
        public string LandLot { get; set; }
        public string Legal { get; set; }
        public string LegalTitle { get; set; }
        public string LevyCode { get; set; }
        public string Lot { get; set; }
        public decimal? LowConsideration { get; set; }
        public int MaxResults { get; set; }
        public bool MobileHomesOnly { get; set; }
        public bool NameMatching { get; set; }
        public NavigationDirectionEnum NavigationDirection { get; set; }
        public NavigationItemTypeEnum NavigationItemType { get; set; }
        public string OrderByClause { get; set; }
        public string OwnerAddress1 { get; set; }
        public string OwnerAddress2 { get; set; }
        public string OwnerCity { get; set; }
        public string OwnerName { get; set; }
        public string OwnerState { get; set; }
        public string OwnerStreetDirection { get; set; }
        public string OwnerStreetName { get; set; }
        public string OwnerStreetNumber { get; set; }
        public string OwnerStreetSuffix { get; set; }
        public string OwnerZip { get; set; }
        public string Page { get; set; }
        public int PageCount { get; set; }
        public string PageCurrent { get; set; }
        public int PageIndex { get; set; }
        public bool PageResults { get; set; }
        public string ParcelID { get; set; }
        public string Period { get; set; }
        public string Phase { get; set; }
        public string PlatBook { get; set; }
        public string PlatPage { get; set; }
        public string PropertySection { get; set; }
        public string Quarter { get; set; }
        public string Range { get; set; }
        public bool ReturnIndexGroups { get; set; }
        public string RightOfWay { get; set; }
        /// <summary>
        /// An untouched filter matches names Exact, because that member is 0 in SearchLikeTypeEnum.
        /// </summary>
        public SearchLikeTypeEnum SearchLikeType { get; set; }
        /// <summary>
        /// An untouched filter searches both sides of a document, because Both is 0 in
        /// SearchPartyTypeEnum.
        /// </summary>
        public SearchPartyTypeEnum SearchPartyType { get; set; }
        public bool SearchWithAndOrAmpersand { get; set; }
        public string Section { get; set; }
        public List<string> SelectedNames { get; set; }
        public List<string> SelectedNamesNames { get; set; }
        public string ShortPlatNumber { get; set; }
        public bool ShowLegalFields { get; set; }
        public DateTime? StartDate { get; set; }
        public string State { get; set; }
        public string StreetDirection { get; set; }
        public string StreetName { get; set; }
        public string StreetNumber { get; set; }
        public string StreetSuffix { get; set; }
        public string Subdivision { get; set; }
        public string SubID { get; set; }
        public string TextField1 { get; set; }
        public string TextField2 { get; set; }
        public string TextField3 { get; set; }
        public string TextField4 { get; set; }
        public string TextField5 { get; set; }
        /// <summary>
        /// TotalCount is an int while TotalRecordsReturnedForPaging is a long. Copying the second
        /// into the first needs an explicit cast.
        /// </summary>
        public int TotalCount { get; set; }
        public long TotalRecordsReturnedForPaging { get; set; }
        public string Township { get; set; }
        public string Unit { get; set; }
        public bool UseCreateDate { get; set; }
        public bool UseMarriageDate { get; set; }
        public long UserIdRunningSearch { get; set; }
        public bool WebPerformingSearch { get; set; }
        public bool WebViewHideNamesAndImages { get; set; }
        public string Week { get; set; }
        public string Zip { get; set; }

        /// <summary>
        /// A search type held as its SearchTypeEnum value; converts implicitly from the enum and from
        /// a number, and to the enum and to long (so it can be switched on with numeric labels).
        /// A null number gives the default search type 0.
        /// </summary>
        [Serializable]
        public struct SearchTypeValue
        {
            /// <summary>
            /// The only state of the struct. Because it is a struct, default(SearchTypeValue) holds
            /// 0, which is Name.
            /// </summary>
            private readonly SearchTypeEnum _value;

            /// <summary>
            /// Any SearchTypeEnum value is accepted as it is, including a number that has no named
            /// member.
            /// </summary>
            public SearchTypeValue(SearchTypeEnum value)
            {
                _value = value;
            }

            public static implicit operator SearchTypeValue(SearchTypeEnum value)
            {
                return new SearchTypeValue(value);
            }

            /// <summary>
            /// A null number becomes 0, so it reads as Name. The long is cast to the byte-based
            /// enum, so in an unchecked context a value above 255 keeps only its low byte; for
            /// example, 257 becomes 1, BookPage.
            /// </summary>
            public static implicit operator SearchTypeValue(long? value)
            {
                return new SearchTypeValue((SearchTypeEnum)value.GetValueOrDefault());
            }

            /// <summary>
            /// Lets the value be compared directly with SearchTypeEnum members, such as
            /// filter.SearchType == SearchTypeEnum.Legal.
            /// </summary>
            public static implicit operator SearchTypeEnum(SearchTypeValue value)
            {
                return value._value;
            }

            /// <summary>
            /// Widens the byte value to long, so a switch over the filter's SearchType can use
            /// plain numeric case labels such as case 7.
            /// </summary>
            public static implicit operator long(SearchTypeValue value)
            {
                return (long)value._value;
            }

            /// <summary>
            /// Several names share one number (1 is both BookPage and BookPageSearch, and 8 is
            /// Consideration, Buyer and ConsiderationSearch). The text returned for such a number
            /// should not be used to tell them apart, and a number with no member prints as digits.
            /// </summary>
            public override string ToString()
            {
                return _value.ToString();
            }
        }
    }
}
