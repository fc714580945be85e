// Stands in for the application server's alpha index service: the scanned index books (AlphaIndex.json) and their
// pages (AlphaPageRecord.json), with the page images drawn at first use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Landmark.Application.MainModule.SearchManagementService;
using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// A row of the server's AlphaPage table: the page as the site sees it, plus the index book it belongs to and
    /// the search type (Addition, Lands) and index type (Deed, Mortgage) it is filed under.
    /// </summary>
    internal sealed class AlphaPageRecord : AlphaPage
    {
        public string IndexName { get; set; }
        public string NbSearchType { get; set; }
        public string NbIndexType { get; set; }
    }

    internal sealed partial class LandmarkPresentationServices
    {
        private static readonly Dictionary<long, byte[]> AlphaImages = new Dictionary<long, byte[]>();

        /// <summary>
        /// Pages of the given search and index type ("All" takes every one), in book and page order.
        /// </summary>
        private static IEnumerable<AlphaPageRecord> AlphaPages(string searchType, string indexType)
        {
            return Store.Find<AlphaPageRecord>(x => (SameText(searchType, "All") || SameText(x.NbSearchType, searchType))
                    && (SameText(indexType, "All") || SameText(x.NbIndexType, indexType)))
                .OrderBy(x => x.NbBook, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => StringExtensions.StringToIntSurpressLetters(x.NbPage)).ThenBy(x => x.NbPage);
        }

        /// <summary>
        /// Section, township and range are numbers: "07" is 7. An empty request matches all.
        /// </summary>
        private static bool SameLand(string wanted, string stored)
        {
            int a, b;
            if (string.IsNullOrWhiteSpace(wanted))
                return true;
            return int.TryParse(wanted.Trim(), out a) && int.TryParse((stored ?? string.Empty).Trim(), out b) ? a == b : SameText(wanted, stored);
        }

        private static AlphaPageDirectory ToDirectory(AlphaPageRecord page, int id)
        {
            return new AlphaPageDirectory
            {
                Id = id, NbSearchType = page.NbSearchType, NbIndexType = page.NbIndexType, AdditionName = page.NbAdditions,
                Section = page.NbSection, Town = page.NbTown, Range = page.NbRange, Book = page.NbBook, Page = page.NbPage
            };
        }

        public IEnumerable<AlphaIndex> GetIndexes()
        {
            return Store.GetAll<AlphaIndex>();
        }

        /// <summary>
        /// Fills in the status and page count of the index book of that name.
        /// </summary>
        public void LoadIndex(AlphaIndex alphaIndex)
        {
            AlphaIndex stored = Store.FirstOrDefault<AlphaIndex>(x => SameText(x.Name, alphaIndex.Name));
            if (stored == null)
                return;
            alphaIndex.Status = stored.Status;
            alphaIndex.PageCount = Store.Find<AlphaPageRecord>(x => SameText(x.IndexName, alphaIndex.Name)).Count;
        }

        public AlphaPage GetBySequenceNumber(AlphaIndex alphaIndex, int sequenceNumber)
        {
            return Store.FirstOrDefault<AlphaPageRecord>(x => SameText(x.IndexName, alphaIndex.Name) && x.SequenceNumber == sequenceNumber);
        }

        /// <summary>
        /// The page on which the criteria falls in the book's alphabetical order: the first page headed by it, else
        /// the last page whose heading comes before it, else the first page; null for a book without pages.
        /// </summary>
        public AlphaPage GetByIndex(AlphaIndex alphaIndex, string criteria)
        {
            List<AlphaPageRecord> pages = Store.Find<AlphaPageRecord>(x => SameText(x.IndexName, alphaIndex.Name)).OrderBy(x => x.SequenceNumber).ToList();
            string wanted = (criteria ?? string.Empty).Trim();
            return pages.FirstOrDefault(x => SameText(x.IndexText, wanted))
                ?? pages.LastOrDefault(x => string.Compare((x.IndexText ?? string.Empty).Trim(), wanted, StringComparison.OrdinalIgnoreCase) < 0)
                ?? pages.FirstOrDefault();
        }

        /// <summary>
        /// The page image as PNG, found by the page's Id or else by its image share and path; drawn once, at first
        /// use, as a blank index page that names its book and page. Null for an unknown page.
        /// </summary>
        public byte[] GetImageAsPNG(AlphaPage alphaPage)
        {
            AlphaPageRecord page = alphaPage == null ? null : Store.FirstOrDefault<AlphaPageRecord>(x => alphaPage.Id > 0 ? x.Id == alphaPage.Id
                : !string.IsNullOrWhiteSpace(alphaPage.ImagePath) && SameText(x.ImageShare, alphaPage.ImageShare) && SameText(x.ImagePath, alphaPage.ImagePath));
            if (page == null)
                return null;
            lock (AlphaImages)
            {
                byte[] png;
                if (!AlphaImages.TryGetValue(page.Id, out png))
                {
                    png = Tiff.CreateCustomMsgPNG(string.Format("{0}\npage {1}\n\nBook {2} Page {3}\n{4}", page.IndexName, page.SequenceNumber, page.NbBook, page.NbPage, page.IndexText), false);
                    AlphaImages[page.Id] = png;
                }
                return png;
            }
        }

        /// <summary>
        /// Runs the site's "select * from [AlphaPage] ... where col='value' and ..." statements: each col='value'
        /// of the where clause must match (numbers by value).
        /// </summary>
        public IEnumerable<AlphaPage> GetViaFreeFormSqlStatment(string sqlStatement)
        {
            Match select = Regex.Match(sqlStatement ?? string.Empty, @"^\s*select\s+\*\s+from\s+\[?AlphaPage\]?.*?\swhere\s(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!select.Success)
                throw new NotSupportedException("The stand-in runs only select * from [AlphaPage] where ...: " + sqlStatement);
            var conditions = Regex.Matches(select.Groups[1].Value, @"\[?(\w+)\]?\s*=\s*'((?:[^']|'')*)'").Cast<Match>()
                .Select(m => new { Property = typeof(AlphaPageRecord).GetProperty(m.Groups[1].Value, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase), Value = m.Groups[2].Value.Replace("''", "'") })
                .ToList();
            return Store.Find<AlphaPageRecord>(x => conditions.All(c => c.Property != null && SameLand(c.Value, Convert.ToString(c.Property.GetValue(x, null)))));
        }

        public IEnumerable<AlphaPage> GetAlphaIndexByBook(string searchType, string indexType, string book)
        {
            return AlphaPages(searchType, indexType).Where(x => SameText(x.NbBook, book)).ToList();
        }

        public IEnumerable<AlphaPage> GetAlphaPageAdditions(string searchType, string indexType, string additionName)
        {
            return AlphaPages(searchType, indexType).Where(x => SameText(x.NbAdditions, additionName)).ToList();
        }

        public IEnumerable<AlphaPage> GetAlphaPageLands(string searchType, string indexType, string section, string township, string range)
        {
            return AlphaPages(searchType, indexType).Where(x => !string.IsNullOrWhiteSpace(x.NbSection)
                && SameLand(section, x.NbSection) && SameLand(township, x.NbTown) && SameLand(range, x.NbRange)).ToList();
        }

        /// <summary>
        /// The addition names that start with the typed text, for the type-ahead.
        /// </summary>
        public List<string> GetAlphaIndexAdditionNames(string searchType, string indexType, string additionName)
        {
            string typed = (additionName ?? string.Empty).Trim();
            return AlphaPages(searchType, indexType).Select(x => (x.NbAdditions ?? string.Empty).Trim())
                .Where(x => x.Length > 0 && x.StartsWith(typed, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public List<string> GetAlphaIndexAdditionNamesFromAlphaPageDirectory(string searchType, string indexType, string additionName)
        {
            return GetAlphaIndexAdditionNames(searchType, indexType, additionName);
        }

        /// <summary>
        /// The directory row of an addition: the book and page where it starts.
        /// </summary>
        public IEnumerable<AlphaPageDirectory> GetAlphaPageAdditionsFromAlphaPageDirectory(string searchType, string indexType, string additionName)
        {
            return GetAlphaPageAdditions(searchType, indexType, additionName).Cast<AlphaPageRecord>()
                .GroupBy(x => (x.NbSearchType + "|" + x.NbIndexType).ToUpperInvariant())
                .Select((g, i) => ToDirectory(g.First(), i + 1)).ToList();
        }

        /// <summary>
        /// The directory rows of a section, township and range: the page where it starts in each book.
        /// </summary>
        public IEnumerable<AlphaPageDirectory> GetAlphaPageLandsFromAlphaPageDirectory(string searchType, string indexType, string section, string township, string range)
        {
            return GetAlphaPageLands(searchType, indexType, section, township, range).Cast<AlphaPageRecord>()
                .GroupBy(x => string.Join("|", x.NbSearchType, x.NbIndexType, x.NbSection, x.NbTown, x.NbRange, x.NbBook).ToUpperInvariant())
                .Select((g, i) => ToDirectory(g.First(), i + 1)).ToList();
        }
    }
}
