namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The kinds of search. The web search form posts the number: 0 name, 1 book/page, 2 legal,
    /// 4 document, 6 date range, 7 parcel id (as the search controller's comments say), 3 clerk file
    /// number and 12 instrument number (DocumentController). The search actions' names
    /// (NameSearch, BookPageSearch, ...) and the grid's column kinds (Number, Parcel, Buyer,
    /// MarriageIndex) share the number of the search they stand for, as the search controller
    /// turns them into a filter by that number; the other numbers are this project's own.
    /// </summary>
    public enum SearchTypeEnum : byte
    {
        Name = 0,
        BookPage = 1,
        Legal = 2,
        Instrument = 3,
        Document = 4,
        CaseNumber = 5,
        DateRange = 6,
        ParcelID = 7,
        Consideration = 8,
        Marriage = 9,
        AdvancedLegalSingleLine = 10,
        QuickSearch = 11,
        InstrumentNumber = 12,
        AbstractSearch = 13,
        Book = 14,
        BookAndPage = 15,
        BookPageSearch = 1,
        Buyer = 8,
        CaseNumberSearch = 5,
        ClerkFileNumber = 3,
        CommonValues = 20,
        ConsiderationSearch = 8,
        CurrentValue = 22,
        DateOfRecordSearch = 6,
        InstrumentSearch = 3,
        IsAreaDocID = 25,
        LegalDocSearchAndImageSearch = 10,
        LegalSearch = 2,
        MarriageIndex = 9,
        MarriageSearch = 9,
        MultipleSearch = 30,
        NameSearch = 0,
        Number = 5,
        Parcel = 7,
        PropertyIDSearch = 7,
        SectionTownshipRange = 35,
        StartDateAndType = 36,
        TypeSearch = 4
    }
}
