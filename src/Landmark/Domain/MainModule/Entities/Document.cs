/*
 * Holds a recorded document or an order item with its index fields, parties, legals, images and
 * fees, and derives display and count values from them. A cart item that stands for a recorded
 * document holds that document in a private inner source. SetInnerSource must run before
 * UpdatePropsFromSearchDoc, which copies the book, page and type data from it. The copy order is
 * kept as JSON text in CopyInfo and goes through GetCopyInfo and SetCopyInfo. UpdateFees links
 * each fee back to this document before computing it. GetData turns the data into labelled,
 * HTML-encoded lines for display, and loading and saving go through ProxyLocator services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FENRIZA.Domain.Core.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using Landmark.ServiceAgents;
using Newtonsoft.Json;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A recorded document, or a document in an order (a search document bought as a copy, a
    /// document being recorded, a subscription or deposit item). It carries its index data,
    /// parties, legals, page images and the fees charged for it.
    /// </summary>
    public class Document : IObjectWithChangeTracker
    {
        /// <summary>
        /// Lookup values (ListName_ListValue in upper case) that documents describe codes with;
        /// filled once by the web site.
        /// </summary>
        public static Dictionary<string, LookupList> _tLookupList { get; set; }

        /// <summary>
        /// The recorded document a cart item stands for. Only SetInnerSource sets it; Source and
        /// UpdatePropsFromSearchDoc read it, and it stays null until set.
        /// </summary>
        private Document _innerSource;
        /// <summary>
        /// Set by SetChildDocInnerSource, whose parameter is named parent, and returned by
        /// ChildDocSource; no other member of this class reads it.
        /// </summary>
        private Document _childDocInnerSource;

        /// <summary>
        /// Every list and the index field object start non-null, so callers can add to them at
        /// once; the setters can put null back, which is why most readers below still check for
        /// null.
        /// </summary>
        public Document()
        {
            DocumentFees = new List<DocumentFee>();
            DocumentNames = new List<DocumentName>();
            DocumentLegals = new List<DocumentLegal>();
            DocumentImages = new List<DocumentImage>();
            TransferFormImages = new List<DocumentImage>();
            DocIndexField = new DocumentIndexField();
        }

        public long Id { get; set; }
        public long OrderId { get; set; }
        public long DocumentTypeId { get; set; }
        public string BookType { get; set; }
        public string BookNumber { get; set; }
        public string PageNumber { get; set; }
        public string ClerkFileNumber { get; set; }
        public string CaseNumber { get; set; }
        public DateTime? RecordDate { get; set; }
        public DateTime? FilingDate { get; set; }
        public DateTime? AcknowledgementDate { get; set; }
        public DateTime? MarriageDate { get; set; }
        /// <summary>
        /// Stored page count; NormalPageCount falls back to it only when there are no undeleted
        /// images.
        /// </summary>
        public int? PageCount { get; set; }
        public string Status { get; set; }
        public int Category { get; set; }
        public string Notes { get; set; }
        public string LegalRule { get; set; }
        /// <summary>
        /// JSON text of a CopyInfo object, written by SetCopyInfo and read by GetCopyInfo; null or
        /// blank means no copy order.
        /// </summary>
        public string CopyInfo { get; set; }
        public int SubscriptionMonths { get; set; }

        /// <summary>
        /// The recorded document that a cart item stands for (a copy bought from a search).
        /// </summary>
        public long? SearchDocumentId { get; set; }
        /// <summary>
        /// The parent document of a child document (an attachment recorded with its parent).
        /// </summary>
        public long? ParentDocId { get; set; }
        public bool IsChildDoc { get; set; }
        public long RealWebDocumentId { get; set; }
        public bool IsRedacted { get; set; }
        public bool HasGroups { get; set; }
        public bool webWatermarkFreeImage { get; set; }
        public bool ActingAsSearchDocData { get; set; }

        /// <summary>
        /// Amounts that fee formulas read by name.
        /// </summary>
        public decimal? Consideration1 { get; set; }
        public decimal? Consideration5 { get; set; }
        public string CityDistrict { get; set; }

        /// <summary>
        /// Number of parties, for fees charged per name.
        /// </summary>
        public int NameCount
        {
            // Counts names of every type, grantors and grantees alike; a null list gives 0.
            get { return DocumentNames == null ? 0 : DocumentNames.Count; }
        }

        public string CeremonyType { get; set; }
        public bool? BloodRelated { get; set; }
        public string BloodRelatedDescription { get; set; }
        public string ApplyingForMaritalStatusOf { get; set; }

        // Marriage license fields.
        public string BrideAllLegalNamesOtherThanBirthOrCurrent { get; set; }
        public string BrideBirthCity { get; set; }
        public string BrideBirthStateOrCountry { get; set; }
        public string BrideCounty { get; set; }
        public string BrideDivorcedWidowedCity { get; set; }
        public string BrideDivorcedWidowedState { get; set; }
        public string BrideDivorcedWidowedTypeOfCourt { get; set; }
        public string BrideEducation { get; set; }
        public string BrideFormerCivilPartnerNames { get; set; }
        public string BrideGender { get; set; }
        public string BrideGuardianFatherCity { get; set; }
        public string BrideGuardianFatherFirstName { get; set; }
        public string BrideGuardianFatherLastName { get; set; }
        public string BrideGuardianFatherMiddleName { get; set; }
        public string BrideGuardianFatherState { get; set; }
        public string BrideGuardianMotherCity { get; set; }
        public string BrideGuardianMotherFirstName { get; set; }
        public string BrideGuardianMotherLastName { get; set; }
        public string BrideGuardianMotherMiddleName { get; set; }
        public string BrideGuardianMotherState { get; set; }
        public string BridePresentMaritalStatus { get; set; }
        public string BridePreviousMarriedName { get; set; }
        public string BrideProofOfAge { get; set; }
        public string BrideState { get; set; }
        public bool? BrideAddressInsideCityLimits { get; set; }
        public DateTime? BrideDivorcedWidowedDate { get; set; }
        public string GroomAllLegalNamesOtherThanBirthOrCurrent { get; set; }
        public string GroomBirthCity { get; set; }
        public string GroomBirthStateOrCountry { get; set; }
        public string GroomCounty { get; set; }
        public string GroomDivorcedWidowedCity { get; set; }
        public string GroomDivorcedWidowedState { get; set; }
        public string GroomDivorcedWidowedTypeOfCourt { get; set; }
        public string GroomEducation { get; set; }
        public string GroomFormerCivilPartnerNames { get; set; }
        public string GroomGender { get; set; }
        public string GroomGuardianFatherCity { get; set; }
        public string GroomGuardianFatherFirstName { get; set; }
        public string GroomGuardianFatherLastName { get; set; }
        public string GroomGuardianFatherMiddleName { get; set; }
        public string GroomGuardianFatherState { get; set; }
        public string GroomGuardianMotherCity { get; set; }
        public string GroomGuardianMotherFirstName { get; set; }
        public string GroomGuardianMotherLastName { get; set; }
        public string GroomGuardianMotherMiddleName { get; set; }
        public string GroomGuardianMotherState { get; set; }
        public string GroomPresentMaritalStatus { get; set; }
        public string GroomPreviousMarriedName { get; set; }
        public string GroomProofOfAge { get; set; }
        public string GroomState { get; set; }
        public bool? GroomAddressInsideCityLimits { get; set; }
        public DateTime? GroomDivorcedWidowedDate { get; set; }
        // Generic index fields that document type fields (DocumentTypeField.FieldName) name.
        public string TextField1 { get; set; }
        public string TextField2 { get; set; }
        public string TextField3 { get; set; }
        public string TextField4 { get; set; }
        public string TextField5 { get; set; }
        public string TextField6 { get; set; }
        public string TextField7 { get; set; }
        public string TextField8 { get; set; }
        public string TextField9 { get; set; }
        public string TextField10 { get; set; }
        public string TextField11 { get; set; }
        public string TextField12 { get; set; }
        public string TextField13 { get; set; }
        public string TextField14 { get; set; }
        public string TextField15 { get; set; }
        public string TextField16 { get; set; }
        public string TextField17 { get; set; }
        public string TextField18 { get; set; }
        public string TextField19 { get; set; }
        public string TextField20 { get; set; }
        public string TextField21 { get; set; }
        public string TextField22 { get; set; }
        public string TextField23 { get; set; }
        public string TextField24 { get; set; }
        public string TextField25 { get; set; }
        public string TextField26 { get; set; }
        public string TextField27 { get; set; }
        public string TextField28 { get; set; }
        public string TextField29 { get; set; }
        public string TextField30 { get; set; }
        public string TextField31 { get; set; }
        public string TextField32 { get; set; }
        public string TextField33 { get; set; }
        public string TextField34 { get; set; }
        public string TextField35 { get; set; }
        public string TextField36 { get; set; }
        public string TextField37 { get; set; }
        public string TextField38 { get; set; }
        public string TextField39 { get; set; }
        public string TextField40 { get; set; }
        public string TextField41 { get; set; }
        public string TextField42 { get; set; }
        public string TextField43 { get; set; }
        public string TextField44 { get; set; }
        public string TextField45 { get; set; }
        public string TextField46 { get; set; }
        public string TextField47 { get; set; }
        public string TextField48 { get; set; }
        public string TextField49 { get; set; }
        public string TextField50 { get; set; }
        public string TextField51 { get; set; }
        public string TextField52 { get; set; }
        public string TextField53 { get; set; }
        public string ComboField1 { get; set; }
        public string ComboField2 { get; set; }
        public string ComboField3 { get; set; }
        public string ComboField4 { get; set; }
        public string ComboField5 { get; set; }
        public string ComboField6 { get; set; }
        public string ComboField7 { get; set; }
        public string ComboField8 { get; set; }
        public DateTime? DateField1 { get; set; }
        public DateTime? DateField2 { get; set; }
        public DateTime? DateField3 { get; set; }
        public DateTime? DateField4 { get; set; }
        public DateTime? DateField5 { get; set; }
        public DateTime? DateField6 { get; set; }
        public DateTime? DateField7 { get; set; }
        public bool? BitField1 { get; set; }
        public bool? BitField2 { get; set; }
        public bool? BitField3 { get; set; }
        public bool? BitField4 { get; set; }
        public bool? BitField5 { get; set; }
        public bool? BitField6 { get; set; }
        public bool? BitField7 { get; set; }
        public bool? BitField8 { get; set; }
        /// <summary>
        /// Summed by TotalFees and FeeAmountByProgramControlString, and recomputed in place by
        /// UpdateFees.
        /// </summary>
        public List<DocumentFee> DocumentFees { get; set; }
        /// <summary>
        /// GetData picks these by NameType, so a name of any other type is never shown there.
        /// </summary>
        public List<DocumentName> DocumentNames { get; set; }
        public List<DocumentLegal> DocumentLegals { get; set; }
        /// <summary>
        /// The page images of the document, in sequence.
        /// </summary>
        public List<DocumentImage> DocumentImages { get; set; }
        /// <summary>
        /// The images of the transfer form filed with the document.
        /// </summary>
        public List<DocumentImage> TransferFormImages { get; set; }
        /// <summary>
        /// TheDocTypeDescription reads its DocumentType when DocType is not loaded.
        /// </summary>
        public DocumentIndexField DocIndexField { get; set; }

        /// <summary>
        /// Json.NET skips members marked JsonIgnore, so these derived and linked values are not
        /// written to JSON and come back empty after a round trip.
        /// </summary>
        [JsonIgnore]
        public List<DocumentImage> NormalImages
        {
            // The same list object as DocumentImages, not a filtered copy; deleted pages are
            // included.
            get { return DocumentImages; }
        }

        [JsonIgnore]
        public int NormalPageCount
        {
            get
            {
                // A null Deleted flag counts as not deleted. Example: five images with two deleted
                // give 3; no images, or all deleted, give PageCount, or 0 when that is null.
                int images = DocumentImages == null ? 0 : DocumentImages.Count(x => !x.Deleted.GetValueOrDefault());
                return images > 0 ? images : PageCount.GetValueOrDefault();
            }
        }

        [JsonIgnore]
        public Order Order { get; set; }

        [JsonIgnore]
        public DocumentType DocType { get; set; }

        /// <summary>
        /// Another name for DocType: both read and write the same value.
        /// </summary>
        [JsonIgnore]
        public DocumentType DocumentType
        {
            get { return DocType; }
            set { DocType = value; }
        }

        [JsonIgnore]
        public string TheDocTypeDescription
        {
            // Null when DocType is not loaded and DocIndexField is null or has no type.
            get { return DocType != null ? DocType.Description : DocIndexField?.DocumentType; }
        }

        [JsonIgnore]
        public bool DocTypeIsHiddenFromWeb
        {
            // Only an explicit true hides the document; no loaded DocType counts as shown.
            get { return DocType != null && DocType.HideFromWeb == true; }
        }

        [JsonIgnore]
        public string BookPage
        {
            // Both parts are trimmed and null becomes empty: BookNumber " 123 " with a null
            // PageNumber gives "123/", and two empty parts give "/", so GetData adds this only
            // when one part is non-blank.
            get { return (BookNumber ?? string.Empty).Trim() + "/" + (PageNumber ?? string.Empty).Trim(); }
        }

        public static Document CreateNew()
        {
            return new Document();
        }

        public static Document GetById(long id)
        {
            // Loads the document through the service ProxyLocator returns; nothing is cached here.
            return ProxyLocator.Service().GetDocumentById(id);
        }

        public static void Change(Document document)
        {
            // Saves the changes through the generic Document service.
            ProxyLocator<Document>.Service().ChangeEntity(document);
        }

        /// <summary>
        /// The description of a lookup code of the given list ("WAC"), or the code itself when the
        /// lookup is not loaded.
        /// </summary>
        public static string GetLookupListDescription(string code, string listName)
        {
            LookupList lookup;
            // Nulls become empty and the key is upper-cased with the current culture: list "wac"
            // and code "ab" give "WAC_AB", and a null code gives "WAC_".
            string key = ((listName ?? string.Empty) + "_" + (code ?? string.Empty)).ToUpper();
            // Falls back to the code when the lookup is not loaded, the key is missing, the entry
            // is null or its text is blank, so a null code comes back null.
            if (_tLookupList != null && _tLookupList.TryGetValue(key, out lookup) && lookup != null
                && !string.IsNullOrWhiteSpace(lookup.StringValue))
                return lookup.StringValue;
            return code;
        }

        /// <summary>
        /// Replaces the commas of a name with the given text ("" removes them).
        /// </summary>
        public static string RemoveCommasFromName(string replacement, string name)
        {
            // A null name gives an empty string, not null, and a null replacement removes the
            // commas: "SMITH, JOHN" with "" gives "SMITH JOHN".
            if (name == null)
                return string.Empty;
            return name.Replace(",", replacement ?? string.Empty);
        }

        /// <summary>
        /// A search document is a cart item that stands for a recorded document.
        /// </summary>
        public bool IsSearchDoc()
        {
            // A null, zero or negative id all count as not a search document.
            return SearchDocumentId.GetValueOrDefault() > 0;
        }

        public Document Source()
        {
            return _innerSource;
        }

        public void SetInnerSource(Document source)
        {
            _innerSource = source;
        }

        public Document ChildDocSource()
        {
            return _childDocInnerSource;
        }

        public void SetChildDocInnerSource(Document parent)
        {
            _childDocInnerSource = parent;
        }

        /// <summary>
        /// Copies the index data of the recorded document this item stands for.
        /// </summary>
        public void UpdatePropsFromSearchDoc()
        {
            // Does nothing until SetInnerSource has been called.
            Document source = _innerSource;
            if (source == null)
                return;
            DocumentTypeId = source.DocumentTypeId;
            // Keeps the current DocType when the source has none loaded.
            DocType = source.DocType ?? DocType;
            BookType = source.BookType;
            BookNumber = source.BookNumber;
            PageNumber = source.PageNumber;
            ClerkFileNumber = source.ClerkFileNumber;
            RecordDate = source.RecordDate;
            // Uses the source's stored count when set, otherwise its count of undeleted images (or
            // 0), so PageCount always has a value afterwards. Names, legals, images and fees are
            // not copied.
            PageCount = source.PageCount.HasValue ? source.PageCount : (int?)source.NormalPageCount;
        }

        public CopyInfo GetCopyInfo()
        {
            // Blank text gives null rather than an empty CopyInfo; text that is not valid JSON
            // makes Json.NET throw.
            if (string.IsNullOrWhiteSpace(CopyInfo))
                return null;
            // The type argument is the CopyInfo class and the argument is this class's string
            // property of the same name.
            return JsonConvert.DeserializeObject<CopyInfo>(CopyInfo);
        }

        public void SetCopyInfo(CopyInfo copyInfo)
        {
            // Null clears the stored text. Json.NET also writes the computed read-only properties
            // such as TotalCopiesPageCount; on reading they have no setter and are skipped.
            CopyInfo = copyInfo == null ? null : JsonConvert.SerializeObject(copyInfo);
        }

        public int DocumentImagesCount()
        {
            // Counts the page images, deleted ones included.
            return DocumentImagesCount(DocumentImageType.NormalImage, false);
        }

        /// <summary>
        /// Number of images of the kind, without the deleted pages when hideDeletedPages is set.
        /// </summary>
        public int DocumentImagesCount(DocumentImageType imageType, bool hideDeletedPages)
        {
            // With hideDeletedPages false every image counts; a null Deleted flag counts as not
            // deleted.
            return ImagesOf(imageType).Count(x => !hideDeletedPages || !x.Deleted.GetValueOrDefault());
        }

        /// <summary>
        /// The image sequence of the index-th page (1-based) when deleted pages are skipped; the
        /// index itself when there is no such page.
        /// </summary>
        public int GetImageSequenceAccountingForDeletedPages(DocumentImageType imageType, int index)
        {
            // Example: sequences 1, 2, 3 and 4 with 2 deleted leave 1, 3 and 4, so index 2 gives
            // 3. An index of 0 or below acts as 1, and an index past the last visible page returns
            // the index itself.
            var image = ImagesOf(imageType).Where(x => !x.Deleted.GetValueOrDefault())
                .OrderBy(x => x.ImageSequence.GetValueOrDefault()).Skip(Math.Max(index - 1, 0)).FirstOrDefault();
            return image == null ? index : image.ImageSequence.GetValueOrDefault();
        }

        private List<DocumentImage> ImagesOf(DocumentImageType imageType)
        {
            // Any type other than TransferForm reads the page images; a null list becomes empty,
            // so counts are 0 and lookups fall back.
            List<DocumentImage> images = imageType == DocumentImageType.TransferForm ? TransferFormImages : DocumentImages;
            return images ?? new List<DocumentImage>();
        }

        public decimal TotalFees()
        {
            // A null list gives 0; otherwise the sum of every fee's TotalAmount.
            return DocumentFees == null ? 0m : DocumentFees.Sum(x => x.TotalAmount);
        }

        /// <summary>
        /// The amount of the fees of this document whose fee has the given program control.
        /// </summary>
        public decimal FeeAmountByProgramControlString(string programControl)
        {
            if (DocumentFees == null)
                return 0m;
            // Both sides are trimmed and compared without case, so " rec " matches "REC", and a
            // null argument matches fees whose control is null or blank.
            return DocumentFees.Where(x => string.Equals((x.ProgramControl ?? string.Empty).Trim(), (programControl ?? string.Empty).Trim(),
                StringComparison.OrdinalIgnoreCase)).Sum(x => x.TotalAmount);
        }

        /// <summary>
        /// Computes every fee of the document again from the fee tables.
        /// </summary>
        public void UpdateFees()
        {
            // Unlike the other readers, this loop does not check for null: DocumentFees must be
            // non-null when this runs.
            foreach (DocumentFee fee in DocumentFees)
            {
                // Links the fee to this document before its calculation runs.
                fee.Document = this;
                FeeCalculation.CalculateFee(this, fee);
            }
        }

        /// <summary>
        /// The document's data as labelled rows for display: each label with its lines. Names are
        /// listed grantors first unless grantorFirst is false; the text fields are HTML-encoded.
        /// No links are built: bUrlEncode, appraiserLink, postfixDocTypeInLinks, enforceBookTypeMatch,
        /// useModifiedBy, confidentialText and the parcel URLs are not used.
        /// </summary>
        public Dictionary<string, List<string>> GetData(bool bUrlEncode, string appraiserLink, bool grantorFirst, string commaBetweenNames,
            string dynamicDocLinks, int legalSummaryPlacement, bool postfixDocTypeInLinks, bool hideClerkFileNumber,
            bool enforceBookTypeMatch, bool useModifiedBy, string confidentialText, string parcelPropertyAppraiserUrl,
            string parcelTaxCollectorUrl, bool includeFees = false)
        {
            // Maps each label to its lines; a label appears only once it has at least one value.
            Dictionary<string, List<string>> data = new Dictionary<string, List<string>>();
            // Skips null and blank values, creates a label's list the first time that label gets a
            // value, and stores the value trimmed.
            Action<string, string> add = (label, value) =>
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                List<string> lines;
                if (!data.TryGetValue(label, out lines))
                    data[label] = lines = new List<string>();
                lines.Add(value.Trim());
            };

            List<DocumentName> names = DocumentNames ?? new List<DocumentName>();
            // Commas are replaced before the name is HTML-encoded, so the replacement text is
            // encoded too; with commaBetweenNames " ", "SMITH, JOHN" becomes "SMITH  JOHN".
            Func<int, IEnumerable<string>> namesOf = type => names.Where(x => x.NameType == type)
                .Select(x => HttpUtility.HtmlEncode(RemoveCommasFromName(commaBetweenNames, x.FullName)));

            // When hidden, the label is left out entirely rather than shown empty.
            if (!hideClerkFileNumber)
                add("Clerk File Number", HttpUtility.HtmlEncode(ClerkFileNumber));
            // Only the order in which the two labels are first added changes; each name type stays
            // under its own label.
            if (grantorFirst)
            {
                foreach (string n in namesOf((int)NameType.Grantor)) add("Grantor", n);
                foreach (string n in namesOf((int)NameType.Grantee)) add("Grantee", n);
            }
            else
            {
                foreach (string n in namesOf((int)NameType.Grantee)) add("Grantee", n);
                foreach (string n in namesOf((int)NameType.Grantor)) add("Grantor", n);
            }
            if (RecordDate.HasValue)
                add("Record Date", RecordDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt"));
            add("Book Type", HttpUtility.HtmlEncode(BookType));
            if (!string.IsNullOrWhiteSpace(BookNumber) || !string.IsNullOrWhiteSpace(PageNumber))
                add("Book/Page", HttpUtility.HtmlEncode(BookPage));
            add("Doc Type", HttpUtility.HtmlEncode(TheDocTypeDescription));
            // Always added, since even "0" is not blank.
            add("Number of Pages", NormalPageCount.ToString());

            // Legal descriptions are encoded and blank ones dropped; LegalRule is shown only when
            // no legal has a description.
            List<string> legals = (DocumentLegals ?? new List<DocumentLegal>())
                .Select(x => HttpUtility.HtmlEncode(x.Description)).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            if (legals.Count == 0 && !string.IsNullOrWhiteSpace(LegalRule))
                legals.Add(HttpUtility.HtmlEncode(LegalRule));
            foreach (string legal in legals)
                add("Legal", legal);

            // Added as given, without HTML encoding, unlike the document's own text values.
            if (!string.IsNullOrWhiteSpace(dynamicDocLinks))
                add("Doc Links", dynamicDocLinks);
            if (includeFees)
                add("Fees", TotalFees().ToString("C"));

            // The legal summary goes last when legalSummaryPlacement asks for the bottom.
            if (legalSummaryPlacement != 0 && data.ContainsKey("Legal"))
            {
                // The same list of lines is removed and added again under the same label, so its
                // contents do not change.
                List<string> legalLines = data["Legal"];
                data.Remove("Legal");
                data.Add("Legal", legalLines);
            }
            // Labels with no value are absent rather than empty.
            return data;
        }
    }
}
