namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The kinds of search. The web search form posts the number: 0 name, 1 book/page, 2 legal,
    /// 4 document, 6 date range, 7 parcel id (as the search controller's comments say), 12 instrument
    /// number (DocumentController); the other numbers are this project's own.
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
        BookPageSearch = 16,
        Buyer = 17,
        CaseNumberSearch = 18,
        ClerkFileNumber = 19,
        CommonValues = 20,
        ConsiderationSearch = 21,
        CurrentValue = 22,
        DateOfRecordSearch = 23,
        InstrumentSearch = 24,
        IsAreaDocID = 25,
        LegalDocSearchAndImageSearch = 26,
        LegalSearch = 27,
        MarriageIndex = 28,
        MarriageSearch = 29,
        MultipleSearch = 30,
        NameSearch = 31,
        Number = 32,
        Parcel = 33,
        PropertyIDSearch = 34,
        SectionTownshipRange = 35,
        StartDateAndType = 36,
        TypeSearch = 37
    }
}
