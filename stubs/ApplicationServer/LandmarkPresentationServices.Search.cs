// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents:
// the document search, the Torrens search, the legal lookups and the report queries, over the
// seeded documents (stubs/data/Document.json, TorrenSearchResult.json, DocumentLegalLookup.json,
// Query.json).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Landmark.Domain.MainModule.Entities;
using Landmark.Services.SmartSearch;
using Newtonsoft.Json;

namespace Landmark.ServiceAgents
{
    internal sealed partial class LandmarkPresentationServices
    {
        #region ISearchService

        /// <summary>
        /// The documents the filter finds, in the order of its OrderByClause. MaxResults above 0
        /// gives one page of that size (page FetchPage, counted from 1). The filter reports back
        /// TotalCount, TotalRecordsReturnedForPaging and ExistsMoreResults. A CommonValues search
        /// answers the bounds and neighbours of the current document (see CommonValues).
        /// </summary>
        public List<SearchResult> GetSearchResults(SearchFilter filter)
        {
            if (filter.SearchType == SearchTypeEnum.CommonValues)
                return CommonValues(filter);
            List<SearchResult> all = Matches(filter).Select(x => ToResult(x.Key, x.Value, filter)).ToList();
            all = Sorted(all, filter.OrderByClause);
            int skip = filter.MaxResults > 0 ? Math.Max(filter.FetchPage - 1, 0) * filter.MaxResults : 0;
            List<SearchResult> page = filter.MaxResults > 0 ? all.Skip(skip).Take(filter.MaxResults).ToList() : all;
            filter.TotalCount = all.Count;
            filter.TotalRecordsReturnedForPaging = all.Count;
            filter.ExistsMoreResults = skip + page.Count < all.Count;
            return page;
        }

        public int GetCountForSearch(SearchFilter filter)
        {
            return Matches(filter).Count;
        }

        /// <summary>
        /// The distinct names, on the side the party type asks for, that match the name asked for.
        /// </summary>
        public List<DocumentName> GetMatchingNames(SearchFilter filter)
        {
            return SearchDocuments(filter)
                .SelectMany(d => Names(d).Where(n => OnSide(n, filter.SearchPartyType) && Like(n.FullName, filter.FullName, filter.SearchLikeType)))
                .GroupBy(n => Key(n.FullName))
                .Select(g => g.First())
                .ToList();
        }

        public List<TorrenSearchResult> GetTorrenResults(TorrenSearchFilter filter)
        {
            return Store.GetAll<TorrenSearchResult>().Where(t =>
                    Like(t.OwnerName, filter.OwnerName, SearchLikeTypeEnum.Contains)
                    && (filter.DateFrom == null || t.CertificateDate >= filter.DateFrom.Value.Date)
                    && (filter.DateTo == null || t.CertificateDate < filter.DateTo.Value.Date.AddDays(1))
                    && (filter.CertNumFrom == null || t.CertificateNumber >= filter.CertNumFrom)
                    && (filter.CertNumTo == null || t.CertificateNumber <= filter.CertNumTo)
                    && (filter.Volume == null || t.VolumeNumber == filter.Volume)
                    && (filter.Page == null || t.PageNumber == filter.Page)
                    && Like(t.AFN, filter.AFN, SearchLikeTypeEnum.Exact)
                    && Like(t.Legal, filter.Legal, SearchLikeTypeEnum.Contains)
                    && Like(t.Additions, filter.Additions, SearchLikeTypeEnum.Contains)
                    && Like(t.Block, filter.Block, SearchLikeTypeEnum.Exact)
                    && Like(t.Lots, filter.Lots, SearchLikeTypeEnum.Exact)
                    && Like(t.Section, filter.Section, SearchLikeTypeEnum.Exact)
                    && Like(t.Township, filter.Township, SearchLikeTypeEnum.Exact)
                    && Like(t.Range, filter.Range, SearchLikeTypeEnum.Exact))
                .OrderBy(t => t.CertificateNumber)
                .ToList();
        }

        /// <summary>
        /// Web searches leave out the document types hidden from the web.
        /// </summary>
        public void SetExcludedDocTypesOnFilter(SearchFilter filter)
        {
            filter.DocTypesToExclude = string.Join(",", Store.Find<DocumentType>(x => x.HideFromWeb == true).Select(x => x.Id));
        }

        public void LoadDocumentDetail(SearchResult searchResult)
        {
            searchResult.DocumentInfo = StoredDocument(searchResult.DocumentId);
        }

        /// <summary>
        /// The other documents recorded on the same parcel, oldest first.
        /// </summary>
        public List<Document> LoadDocLinks(SearchResult searchResult)
        {
            Document doc = Store.GetById<Document>(searchResult.DocumentId);
            if (doc == null)
                return new List<Document>();
            HashSet<string> parcels = new HashSet<string>(Legals(doc).Select(l => Digits(l.ParcelID)).Where(p => p.Length > 0));
            return Store.Find<Document>(d => d.Id != doc.Id && Legals(d).Any(l => parcels.Contains(Digits(l.ParcelID))))
                .OrderBy(d => d.RecordDate).Select(d => StoredDocument(d.Id)).ToList();
        }

        /// <summary>
        /// The document with this clerk file number, 0 when none.
        /// </summary>
        public long GetDocumentIdFromClerkFileNumber(string clerkFileNumber)
        {
            Document doc = Store.FirstOrDefault<Document>(d => SameText(d.ClerkFileNumber, clerkFileNumber));
            return doc == null ? 0 : doc.Id;
        }

        /// <summary>
        /// The latest document on the parcel (dashes do not count), 0 when none.
        /// </summary>
        public long GetDocumentIdFromParcelId(string parcelId)
        {
            string wanted = Digits(parcelId);
            Document doc = wanted.Length == 0 ? null : Store.Find<Document>(d => Legals(d).Any(l => Digits(l.ParcelID) == wanted))
                .OrderByDescending(d => d.RecordDate).FirstOrDefault();
            return doc == null ? 0 : doc.Id;
        }

        #endregion

        #region IOrderService: Torrens and legal lookups

        public TorrenSearchResult GetFullTorren(int torrenId)
        {
            return Store.FirstOrDefault<TorrenSearchResult>(x => x.TorrenId == torrenId);
        }

        /// <summary>
        /// The legal lookups by the filter's search type; a subdivision matches whole, or anywhere
        /// in the name with SubdivisionLikeSearch. Only plats (lookups with lot ranges) in
        /// AbstractMode.
        /// </summary>
        public List<DocumentLegalLookup> GetLegalLookups(DocumentLegalSearchFilter filter)
        {
            return Store.GetAll<DocumentLegalLookup>().Where(x =>
            {
                if (filter.ActiveOnly && !x.Active) return false;
                if (filter.AbstractMode && (x.DocumentLegalLookupDetails == null || x.DocumentLegalLookupDetails.Count == 0)) return false;
                switch (filter.SearchType)
                {
                    case DocumentLegalSearchType.ParcelId:
                        return Digits(x.ParcelID).Length > 0 && Digits(x.ParcelID).StartsWith(Digits(filter.ParcelID));
                    case DocumentLegalSearchType.PlatBook:
                        return Like(x.PlatBook, filter.PlatBook, SearchLikeTypeEnum.Exact) && Like(x.PlatPage, filter.PlatPage, SearchLikeTypeEnum.Exact);
                    case DocumentLegalSearchType.Pls:
                        return Like(x.Section, filter.Section, SearchLikeTypeEnum.Exact) && Like(x.Township, filter.Township, SearchLikeTypeEnum.Exact) && Like(x.Range, filter.Range, SearchLikeTypeEnum.Exact);
                    default:
                        return Like(x.Subdivision, filter.Subdivision, filter.SubdivisionLikeSearch ? SearchLikeTypeEnum.Contains : SearchLikeTypeEnum.Exact)
                            && Like(x.Lot, filter.Lot, SearchLikeTypeEnum.Exact);
                }
            }).ToList();
        }

        #endregion

        #region IQueryManagementservice: the report and additional-search queries

        /// <summary>
        /// The rows of a query as the JSON of a DataTable. The search-result reports
        /// (webresultsummary, webresultdetailed) list the documents of their "documentid"
        /// parameter (comma-separated ids); "partybyyear" lists the documents with a party whose
        /// name holds "name", recorded in "year" when given; "receipt" lists the receipt of the
        /// order "orderid".
        /// </summary>
        public byte[] GetReportDataTable(Query query, List<QueryParameter> parameters = null)
        {
            List<QueryParameter> given = parameters ?? query.QueryParameters ?? new List<QueryParameter>();
            Func<string, string> param = name => given.FirstOrDefault(p => SameText(p.Parameter, name))?.ParamValue;
            string control = (query.ProgramControl ?? string.Empty).Trim().ToLowerInvariant();
            List<Document> docs;
            if (control == "webresultsummary" || control == "webresultdetailed")
            {
                List<long> ids = (param("documentid") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => long.Parse(x.Trim())).ToList();
                docs = ids.Select(id => StoredDocument(id)).Where(d => d != null).ToList();
            }
            else if (control == "partybyyear")
            {
                string name = param("name");
                int year;
                bool byYear = int.TryParse(param("year"), out year);
                docs = SearchDocuments(new SearchFilter()).Where(d => Names(d).Any(n => Like(n.FullName, name, SearchLikeTypeEnum.Contains))
                    && (!byYear || (d.RecordDate.HasValue && d.RecordDate.Value.Year == year))).OrderBy(d => d.RecordDate).ToList();
            }
            else if (control == "receipt")
                return ReceiptDataTable(query, param("orderid"));
            else
                throw NotSeeded();

            DataTable table = new DataTable(query.Description ?? "Report");
            table.Columns.Add("documentid", typeof(long));
            table.Columns.Add("Clerk File Number", typeof(string));
            table.Columns.Add("Record Date", typeof(DateTime));
            table.Columns.Add("Doc Type", typeof(string));
            table.Columns.Add("Book/Page", typeof(string));
            table.Columns.Add("Grantor", typeof(string));
            table.Columns.Add("Grantee", typeof(string));
            bool detailed = control != "webresultsummary";
            if (detailed)
            {
                table.Columns.Add("Legal", typeof(string));
                table.Columns.Add("Consideration", typeof(decimal));
            }
            foreach (Document d in docs)
            {
                DataRow row = table.NewRow();
                row["documentid"] = d.Id;
                row["Clerk File Number"] = d.ClerkFileNumber;
                row["Record Date"] = (object)d.RecordDate ?? DBNull.Value;
                row["Doc Type"] = d.DocType?.Description;
                row["Book/Page"] = d.BookType + " " + d.BookPage;
                row["Grantor"] = NamesOf(d, NameType.Grantor, ", ");
                row["Grantee"] = NamesOf(d, NameType.Grantee, ", ");
                if (detailed)
                {
                    row["Legal"] = string.Join("; ", Legals(d).Select(l => l.Description));
                    row["Consideration"] = (object)d.Consideration1 ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(table));
        }

        /// <summary>
        /// The report design of a query: the stand-in renderers lay out the data alone, so the
        /// design is the query's description.
        /// </summary>
        public byte[] GetReportFile(Query query)
        {
            return Encoding.UTF8.GetBytes(query.Description ?? query.Code ?? "Report");
        }

        #endregion

        #region search over the seeded documents

        /// <summary>
        /// The documents a web search may see: not of a type it leaves out, each with its type.
        /// </summary>
        private List<Document> SearchDocuments(SearchFilter filter)
        {
            Dictionary<long, DocumentType> types = Store.GetAll<DocumentType>().ToDictionary(x => x.Id);
            HashSet<long> excluded = new HashSet<long>((filter.DocTypesToExclude ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => long.Parse(x.Trim())));
            if (filter.WebPerformingSearch)
                excluded.UnionWith(types.Values.Where(x => x.HideFromWeb == true).Select(x => x.Id));
            // The search index holds recorded documents only, not the copies that orders keep.
            List<Document> docs = Store.Find<Document>(d => d.OrderId == 0 && !excluded.Contains(d.DocumentTypeId));
            foreach (Document d in docs)
            {
                DocumentType type;
                d.DocType = types.TryGetValue(d.DocumentTypeId, out type) ? type : null;
            }
            return docs;
        }

        /// <summary>
        /// Each document the filter finds, with the name it was found by (name searches).
        /// </summary>
        private List<KeyValuePair<Document, string>> Matches(SearchFilter filter)
        {
            SearchTypeEnum type = filter.SearchType;
            List<KeyValuePair<Document, string>> found = new List<KeyValuePair<Document, string>>();
            foreach (Document d in SearchDocuments(filter))
            {
                string foundName = null;
                if (!FieldsMatch(d, filter, type, ref foundName))
                    continue;
                if (!InDates(d, filter, type) || !OfTypes(d, filter, type))
                    continue;
                if (filter.AllowTownFilter && !string.IsNullOrWhiteSpace(filter.City) && !SameText(d.CityDistrict, filter.City))
                    continue;
                found.Add(new KeyValuePair<Document, string>(d, foundName));
            }
            return found;
        }

        private bool FieldsMatch(Document d, SearchFilter f, SearchTypeEnum type, ref string foundName)
        {
            switch (type)
            {
                case SearchTypeEnum.Name:
                case SearchTypeEnum.Marriage:
                    if (type == SearchTypeEnum.Marriage && d.MarriageDate == null)
                        return false;
                    if (f.BookType > 0 && !SameText(d.BookType, BookTypeCode(f)))
                        return false;
                    DocumentName name = Names(d).FirstOrDefault(n => OnSide(n, f.SearchPartyType) && NameWanted(n, f));
                    foundName = name?.FullName;
                    return name != null;
                case SearchTypeEnum.BookPage:
                case SearchTypeEnum.BookAndPage:
                    return SameText(d.BookType, BookTypeCode(f)) && SameText(d.BookNumber, f.Book) && (string.IsNullOrWhiteSpace(f.Page) || SameText(d.PageNumber, f.Page));
                case SearchTypeEnum.Instrument:
                case SearchTypeEnum.InstrumentNumber:
                    return !string.IsNullOrWhiteSpace(f.InstrumentNumber) && Like(d.ClerkFileNumber, f.InstrumentNumber, f.SearchLikeType)
                        && (!f.IncludeBookTypeWithInstrumentSearch || SameText(d.BookType, BookTypeCode(f)));
                case SearchTypeEnum.CaseNumber:
                    return !string.IsNullOrWhiteSpace(f.CaseNumber) && Like(d.CaseNumber, f.CaseNumber, f.SearchLikeType);
                case SearchTypeEnum.ParcelID:
                    return !string.IsNullOrWhiteSpace(f.ParcelID) && Legals(d).Any(l => Like(l.ParcelID, f.ParcelID, f.SearchLikeType) || (Digits(f.ParcelID).Length > 0 && Like(Digits(l.ParcelID), Digits(f.ParcelID), f.SearchLikeType)));
                case SearchTypeEnum.Consideration:
                    return d.Consideration1.HasValue && (f.LowConsideration == null || d.Consideration1 >= f.LowConsideration) && (f.HighConsideration == null || d.Consideration1 <= f.HighConsideration);
                case SearchTypeEnum.Legal:
                    return !string.IsNullOrWhiteSpace(f.Legal) && Legals(d).Any(l => Like(l.Description, f.Legal, f.SearchLikeType == SearchLikeTypeEnum.Exact ? SearchLikeTypeEnum.Exact : SearchLikeTypeEnum.Contains));
                case SearchTypeEnum.AdvancedLegalSingleLine:
                case SearchTypeEnum.SectionTownshipRange:
                    return Legals(d).Any(l => Like(l.Lot, f.Lot, SearchLikeTypeEnum.Exact) && Like(l.Block, f.Block, SearchLikeTypeEnum.Exact)
                        && Like(l.Unit, f.Unit, SearchLikeTypeEnum.Exact) && Like(l.Building, f.Building, SearchLikeTypeEnum.Exact)
                        && Like(l.Subdivision, f.Subdivision, SearchLikeTypeEnum.StartsWith) && Like(l.Section, f.Section, SearchLikeTypeEnum.Exact)
                        && Like(l.Township, f.Township, SearchLikeTypeEnum.Exact) && Like(l.Range, f.Range, SearchLikeTypeEnum.Exact)
                        && Like(l.ParcelID, f.ParcelID, SearchLikeTypeEnum.Exact) && Like(l.Description, f.Legal, SearchLikeTypeEnum.Contains)
                        && (f.ExactQuarterSearch ? Like(l.Quarter, f.Quarter, SearchLikeTypeEnum.Exact) : Like(l.Quarter, f.Quarter, SearchLikeTypeEnum.Contains)));
                case SearchTypeEnum.AbstractSearch:
                    return InAbstract(d, f);
                default:
                    return true;
            }
        }

        /// <summary>
        /// A document of the plat the abstract asks for: with master recordings the plat's own
        /// recordings (legals without a lot), else the lots of the group, block, code and lot
        /// range asked for (all of the plat's lot ranges when none is).
        /// </summary>
        private bool InAbstract(Document d, SearchFilter f)
        {
            DocumentLegalLookup plat = Store.GetById<DocumentLegalLookup>(f.DocumentLegalLookupId);
            if (plat == null)
                return false;
            List<DocumentLegalLookupDetail> ranges = (plat.DocumentLegalLookupDetails ?? new List<DocumentLegalLookupDetail>())
                .Where(r => Like(r.LegalGroup, f.DocumentLegalGroup, SearchLikeTypeEnum.Exact) && Like(r.Block, f.DocumentLegalBlock, SearchLikeTypeEnum.Exact) && Like(r.LegalCode, f.DocumentLegalLegalCode, SearchLikeTypeEnum.Exact)).ToList();
            return Legals(d).Any(l =>
            {
                if (!SameText(l.Subdivision, plat.Subdivision))
                    return false;
                if (f.DocumentLegalMasterRecordings)
                    return string.IsNullOrWhiteSpace(l.Lot);
                int lot;
                if (!int.TryParse(l.Lot, out lot))
                    return false;
                return ranges.Any(r => SameText(r.Block, l.Block) && lot >= Number(f.DocumentLegalFromLot, Number(r.FromLot, 0)) && lot <= Number(f.DocumentLegalToLot, Number(r.ToLot, int.MaxValue))
                    && lot >= Number(r.FromLot, 0) && lot <= Number(r.ToLot, int.MaxValue));
            });
        }

        /// <summary>
        /// The record date (the marriage date for a marriage search that asks for it) inside
        /// StartDate..EndDate, both days whole. Searches by number or book/page and searches
        /// flagged DoNotUseDates take any date.
        /// </summary>
        private static bool InDates(Document d, SearchFilter f, SearchTypeEnum type)
        {
            if (f.DoNotUseDates || type == SearchTypeEnum.BookPage || type == SearchTypeEnum.BookAndPage || type == SearchTypeEnum.Instrument
                || type == SearchTypeEnum.InstrumentNumber || type == SearchTypeEnum.ClerkFileNumber)
                return true;
            DateTime? date = f.UseMarriageDate ? d.MarriageDate : d.RecordDate;
            if (f.StartDate.HasValue && (date == null || date.Value < f.StartDate.Value.Date))
                return false;
            if (f.EndDate.HasValue && (date == null || date.Value >= f.EndDate.Value.Date.AddDays(1)))
                return false;
            return true;
        }

        private static bool OfTypes(Document d, SearchFilter f, SearchTypeEnum type)
        {
            if (f.DocTypeIds == null || f.DocTypeIds.Count == 0)
                return true;
            return f.DocTypeIds.Contains(d.DocumentTypeId);
        }

        private bool NameWanted(DocumentName n, SearchFilter f)
        {
            List<string> picked = (f.SelectedNamesNames ?? new List<string>()).ToList();
            if (picked.Count == 0 && f.SelectedNames != null && f.SelectedNames.Count > 0)
            {
                HashSet<long> ids = new HashSet<long>(f.SelectedNames.Select(x => { long id; long.TryParse(x, out id); return id; }));
                picked = Store.GetAll<Document>().SelectMany(Names).Where(x => ids.Contains(x.Id)).Select(x => x.FullName).ToList();
            }
            if (picked.Count > 0)
                return picked.Any(p => SameText(p, n.FullName));
            return !string.IsNullOrWhiteSpace(f.FullName) && Like(n.FullName, f.FullName, f.SearchLikeType);
        }

        private static bool OnSide(DocumentName n, SearchPartyTypeEnum party)
        {
            if (party == SearchPartyTypeEnum.DirectName)
                return n.NameType == (int)NameType.Grantor;
            if (party == SearchPartyTypeEnum.ReverseName)
                return n.NameType == (int)NameType.Grantee;
            return true;
        }

        private static string BookTypeCode(SearchFilter f)
        {
            if (!string.IsNullOrWhiteSpace(f.BookTypeDesc))
                return f.BookTypeDesc;
            return Store.GetById<BookType>(f.BookType)?.Code;
        }

        private static SearchResult ToResult(Document d, string foundName, SearchFilter f)
        {
            List<DocumentLegal> legals = Legals(d).ToList();
            DocumentLegal first = legals.FirstOrDefault() ?? new DocumentLegal();
            decimal consideration = d.Consideration1.GetValueOrDefault();
            string legal = string.Join(Environment.NewLine, legals.Select(l => l.Description));
            return new SearchResult
            {
                DocumentId = d.Id,
                SearchName = foundName,
                DirectName = NamesOf(d, NameType.Grantor, Environment.NewLine),
                ReverseName = NamesOf(d, NameType.Grantee, Environment.NewLine),
                DisplayDate = f.UseMarriageDate ? d.MarriageDate : d.RecordDate,
                RecordDate = d.RecordDate,
                MarriageDate = d.MarriageDate,
                AcknowledgementDate = d.AcknowledgementDate,
                DocumentTypeDesc = d.DocType?.Description,
                BookType = d.BookType,
                Book = d.BookNumber,
                Page = d.PageNumber,
                BookFormatted = d.BookNumber,
                PageFormatted = d.PageNumber,
                BookPage = d.BookPage,
                ClerkFileNumber = d.ClerkFileNumber,
                CaseNumber = d.CaseNumber,
                Consideration1 = consideration,
                ConsiderationWithValue = consideration,
                Status = d.Status,
                City = d.CityDistrict,
                ImageCount = d.NormalPageCount,
                Legal = legal,
                PlainLegal = legal,
                _plainLegalO = legal,
                ParcelID = first.ParcelID,
                ParcelIdWithDashes = first.ParcelID,
                ParcelIdNoDashes = Digits(first.ParcelID),
                Lot = first.Lot,
                Block = first.Block,
                Unit = first.Unit,
                Building = first.Building,
                Subdivision = first.Subdivision,
                Section = first.Section,
                Township = first.Township,
                Range = first.Range,
                Quarter = first.Quarter
            };
        }

        private static List<SearchResult> Sorted(List<SearchResult> results, string orderBy)
        {
            switch ((orderBy ?? string.Empty).Trim())
            {
                case "DirectName": return results.OrderBy(x => x.DirectName).ThenBy(x => x.RecordDate).ToList();
                case "ReverseName": return results.OrderBy(x => x.ReverseName).ThenBy(x => x.RecordDate).ToList();
                case "Book": return results.OrderBy(x => x.BookType).ThenBy(x => Number(x.Book, 0)).ThenBy(x => Number(x.Page, 0)).ToList();
                case "ClerkFileNumber": return results.OrderBy(x => x.ClerkFileNumber).ToList();
                case "CaseNumber": return results.OrderBy(x => x.CaseNumber).ToList();
                case "ParcelID": return results.OrderBy(x => x.ParcelID).ToList();
                case "Consideration1": return results.OrderBy(x => x.Consideration1).ToList();
                default: return results.OrderBy(x => x.RecordDate).ThenBy(x => x.ClerkFileNumber).ToList();
            }
        }

        private static IEnumerable<DocumentLegal> Legals(Document d)
        {
            return d.DocumentLegals ?? new List<DocumentLegal>();
        }

        private static IEnumerable<DocumentName> Names(Document d)
        {
            return d.DocumentNames ?? new List<DocumentName>();
        }

        private static string NamesOf(Document d, NameType side, string separator)
        {
            return string.Join(separator, Names(d).Where(n => n.NameType == (int)side).Select(n => n.FullName));
        }

        /// <summary>
        /// An empty wanted value matches anything; otherwise the value, ignoring case and outer
        /// spaces, is the wanted one, starts with it or holds it.
        /// </summary>
        private static bool Like(string value, string wanted, SearchLikeTypeEnum how)
        {
            if (string.IsNullOrWhiteSpace(wanted))
                return true;
            string v = Key(value);
            string w = Key(wanted);
            switch (how)
            {
                case SearchLikeTypeEnum.StartsWith: return v.StartsWith(w, StringComparison.Ordinal);
                case SearchLikeTypeEnum.Contains: return v.Contains(w);
                default: return v == w;
            }
        }

        private static string Key(string value)
        {
            return (value ?? string.Empty).Trim().ToUpperInvariant();
        }

        private static string Digits(string value)
        {
            return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
        }

        private static int Number(string value, int fallback)
        {
            int n;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : fallback;
        }

        #endregion
    }
}
