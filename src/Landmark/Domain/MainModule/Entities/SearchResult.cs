using System;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// One row of a document search: the document's summary fields as the grid shows them, the
    /// names joined by new lines, and (once loaded) the full document in DocumentInfo.
    /// _docLinksO and _plainLegalO are the links and plain legal of the row's own document when
    /// the row stands for a group (Group), whose ShowDocLinksInSearchSummary and PlainLegal are
    /// the group's.
    /// </summary>
    public class SearchResult : ISearchResult
    {
        public string _docLinksO { get; set; }
        public string _plainLegalO { get; set; }
        public DateTime? AcknowledgementDate { get; set; }
        public string Block { get; set; }
        public string Book { get; set; }
        public string BookFormatted { get; set; }
        public string BookPage { get; set; }
        public string BookType { get; set; }
        public string Building { get; set; }
        public string CaseNumber { get; set; }
        public string City { get; set; }
        public string ClerkFileNumber { get; set; }
        public string Comment { get; set; }
        public string Confidential { get; set; }
        public decimal Consideration1 { get; set; }
        public decimal ConsiderationWithValue { get; set; }
        public string DirectName { get; set; }
        public DateTime? DisplayDate { get; set; }
        public string District { get; set; }
        public long DocumentId { get; set; }
        public Document DocumentInfo { get; set; }
        public DocumentGA DocumentInfoGA { get; set; }
        public string DocumentTypeDesc { get; set; }
        public bool Group { get; set; }
        public int ImageCount { get; set; }
        public string LandLot { get; set; }
        public string Legal { get; set; }
        public string Location { get; set; }
        public string Lot { get; set; }
        public DateTime? MarriageDate { get; set; }
        public string Page { get; set; }
        public string PageFormatted { get; set; }
        public string ParcelID { get; set; }
        public string ParcelIdNoDashes { get; set; }
        public string ParcelIdWithDashes { get; set; }
        public string PlainLegal { get; set; }
        public string PropertySection { get; set; }
        public string Quarter { get; set; }
        public string Range { get; set; }
        public DateTime? RecordDate { get; set; }
        public string ReverseName { get; set; }
        public string SearchDocLink { get; set; }
        public string SearchName { get; set; }
        public string Section { get; set; }
        public int Security { get; set; }
        public string ShowDocLinksInSearchSummary { get; set; }
        public string Status { get; set; }
        public string Subdivision { get; set; }
        public string Township { get; set; }
        public string Unit { get; set; }
        public bool Viewed { get; set; }
    }
}
