namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Makes the detached copy of a document that another document keeps as its source (a cart
    /// item's recorded document, a child document's parent).
    /// </summary>
    public static class DocumentDTO
    {
        public static Document GetDTOFromDomainEntity(Document document)
        {
            if (document == null)
                return null;
            Document copy = new Document();
            copy.Id = document.Id;
            copy.DocumentTypeId = document.DocumentTypeId;
            copy.DocType = document.DocType;
            copy.BookType = document.BookType;
            copy.BookNumber = document.BookNumber;
            copy.PageNumber = document.PageNumber;
            copy.ClerkFileNumber = document.ClerkFileNumber;
            copy.RecordDate = document.RecordDate;
            copy.PageCount = document.PageCount;
            copy.IsRedacted = document.IsRedacted;
            copy.ActingAsSearchDocData = document.ActingAsSearchDocData;
            copy.DocumentNames = document.DocumentNames;
            copy.DocumentLegals = document.DocumentLegals;
            copy.DocumentImages = document.DocumentImages;
            copy.TransferFormImages = document.TransferFormImages;
            return copy;
        }
    }
}
