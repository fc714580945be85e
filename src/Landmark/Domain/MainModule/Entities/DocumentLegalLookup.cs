using System;
using System.Collections.Generic;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A legal (plat) lookup: a recorded subdivision plat or one of its lots, with where it was
    /// recorded (PlatBook/PlatPage), its section/township/range, the lot's status (a LotStatus
    /// lookup code) and, for an abstract, the lot ranges of the plat (DocumentLegalLookupDetails).
    /// TextField1 holds the plat's year, TextField25 the sub-name.
    /// </summary>
    public class DocumentLegalLookup
    {
        public DocumentLegalLookup()
        {
            DocumentLegalLookupDetails = new List<DocumentLegalLookupDetail>();
        }

        public long Id { get; set; }
        public string Subdivision { get; set; }
        public string ParcelID { get; set; }
        public string PlatBook { get; set; }
        public string PlatPage { get; set; }
        public string LevyCode { get; set; }
        public string Section { get; set; }
        public string Township { get; set; }
        public string Range { get; set; }
        public string Lot { get; set; }
        public string Block { get; set; }
        public string LotSort { get; set; }
        public string LotStatus { get; set; }
        public string TextField1 { get; set; }
        public string TextField25 { get; set; }
        public bool Active { get; set; }
        public DateTime? ModifyDate { get; set; }
        public List<DocumentLegalLookupDetail> DocumentLegalLookupDetails { get; set; }
    }

    /// <summary>
    /// One lot range of a plat's abstract: the legal code and group, the block and the lots
    /// FromLot to ToLot.
    /// </summary>
    public class DocumentLegalLookupDetail
    {
        public long Id { get; set; }
        public string LegalCode { get; set; }
        public string LegalGroup { get; set; }
        public string Block { get; set; }
        public string FromLot { get; set; }
        public string ToLot { get; set; }
    }
}
