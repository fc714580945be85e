/*
 * Holds the criteria of a Torrens certificate search as plain settable properties with no logic of
 * its own. Numbers and dates are nullable so each can stay unset, and certificate number and date
 * each come as From/To pairs.
 */
using System;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A search of the Torrens (registered land) certificates; unset fields do not filter.
    /// </summary>
    public class TorrenSearchFilter
    {
        public string AFN { get; set; }
        public string OwnerName { get; set; }
        /// <summary>
        /// Both ends are nullable and set on their own, so a filter may hold only one end.
        /// </summary>
        public long? CertNumFrom { get; set; }
        public long? CertNumTo { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public long? Volume { get; set; }
        public long? Page { get; set; }
        public string Legal { get; set; }
        public string Lots { get; set; }
        public string Block { get; set; }
        public string Additions { get; set; }
        public string Section { get; set; }
        public string Township { get; set; }
        public string Range { get; set; }
    }
}
