using System;
using System.Collections.Generic;
using System.Linq;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// What copies of a document are ordered: how many, how many of them certified, and which pages
    /// (all pages, or a page range such as "1-3,5").
    /// </summary>
    public class CopyInfo
    {
        public int NumberofCopies { get; set; }
        public bool CertifyCopies { get; set; }
        public int CertifiedCopies { get; set; }
        public int NumberofDocumentPages { get; set; }
        public bool UseAllPages { get; set; }
        public bool UsePageRange { get; set; }
        public string PageRange { get; set; }
        public bool UsePlatPrinter { get; set; }

        /// <summary>
        /// True when some of the copies are not certified.
        /// </summary>
        public bool HasUnCertifiedCopies
        {
            get { return NumberofCopies > (CertifyCopies ? CertifiedCopies : 0); }
        }

        /// <summary>
        /// Pages of all the copies together: the pages of one copy times the number of copies.
        /// </summary>
        public int TotalCopiesPageCount
        {
            get { return SinglePagesCount() * Math.Max(NumberofCopies, 1); }
        }

        /// <summary>
        /// A page range is invalid when it does not parse, is empty, or names a page beyond the
        /// document's pages (when the page count is known). No range at all is valid.
        /// </summary>
        public bool PageRangeInValid()
        {
            if (string.IsNullOrWhiteSpace(PageRange))
                return false;
            List<int> pages = ParsePageRange(PageRange);
            if (pages == null || pages.Count == 0)
                return true;
            return NumberofDocumentPages > 0 && pages.Any(p => p > NumberofDocumentPages);
        }

        /// <summary>
        /// The pages of one copy, in order and each once: the page range when one is given and
        /// valid, otherwise every page of the document.
        /// </summary>
        public List<int> SinglePagesInPageRange()
        {
            if (!string.IsNullOrWhiteSpace(PageRange) && !UseAllPages)
            {
                List<int> pages = ParsePageRange(PageRange);
                if (pages != null)
                    return pages;
            }
            return Enumerable.Range(1, Math.Max(NumberofDocumentPages, 0)).ToList();
        }

        public int SinglePagesCount()
        {
            return SinglePagesInPageRange().Count;
        }

        /// <summary>
        /// "1-3, 5" gives 1, 2, 3, 5. Returns null when a part is not a page or a range of pages.
        /// </summary>
        private static List<int> ParsePageRange(string range)
        {
            SortedSet<int> pages = new SortedSet<int>();
            foreach (string raw in range.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string part = raw.Trim();
                if (part.Length == 0)
                    continue;
                string[] ends = part.Split('-');
                int from, to;
                if (ends.Length == 1 && int.TryParse(ends[0].Trim(), out from) && from > 0)
                {
                    pages.Add(from);
                }
                else if (ends.Length == 2 && int.TryParse(ends[0].Trim(), out from) && int.TryParse(ends[1].Trim(), out to)
                         && from > 0 && to >= from)
                {
                    for (int p = from; p <= to; p++)
                        pages.Add(p);
                }
                else
                {
                    return null;
                }
            }
            return pages.ToList();
        }

        /// <summary>
        /// Two copy infos are equal when they order the same copies of the same pages.
        /// </summary>
        public override bool Equals(object obj)
        {
            CopyInfo other = obj as CopyInfo;
            if (other == null)
                return false;
            return NumberofCopies == other.NumberofCopies
                && CertifyCopies == other.CertifyCopies
                && CertifiedCopies == other.CertifiedCopies
                && UsePlatPrinter == other.UsePlatPrinter
                && SinglePagesInPageRange().SequenceEqual(other.SinglePagesInPageRange());
        }

        public override int GetHashCode()
        {
            return NumberofCopies ^ (CertifiedCopies << 8) ^ (CertifyCopies ? 1 << 16 : 0);
        }
    }
}
