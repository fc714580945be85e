/*
 * Holds one certificate row found by a Torrens search, as plain settable properties with no logic
 * of its own.
 */
using System;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A Torrens certificate found by a TorrenSearchFilter.
    /// </summary>
    public class TorrenSearchResult
    {
        /// <summary>
        /// TorrenId is the only number that is not nullable, so a row may lack its certificate
        /// number, date, volume or page.
        /// </summary>
        public long TorrenId { get; set; }
        public long? CertificateNumber { get; set; }
        public DateTime? CertificateDate { get; set; }
        public long? VolumeNumber { get; set; }
        public long? PageNumber { get; set; }
        public string OwnerName { get; set; }
        public string Status { get; set; }
        public string Additions { get; set; }
        public string Section { get; set; }
        public string Township { get; set; }
        public string Range { get; set; }
        /// <summary>
        /// AFN, Legal, Lots and Block have the same names and string type as the matching
        /// TorrenSearchFilter fields.
        /// </summary>
        public string AFN { get; set; }
        public string Legal { get; set; }
        public string Lots { get; set; }
        public string Block { get; set; }
    }
}
