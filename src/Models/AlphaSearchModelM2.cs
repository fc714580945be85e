/*
 * Holds the inputs and results of an alpha index search and runs the searches through the alpha
 * index service of Main.Instance(). FindAdditionIndex and FindLandsIndex read directory rows for
 * the current search and index types. For each row they keep, they query the AlphaPage table for
 * the document id and image location of one result. FindAlpahSearchBook fills results straight
 * from the pages of one book, and GetAlphaIndexByBook fills the separate back/next list that
 * ArrayIndexOfDocumentBeingViewed points into. Each find clears its list first and ends with
 * CustomSortOrder; the constructor runs Init to set the starting state.
 */
using Landmark.Application.MainModule.SearchManagementService;
using Landmark.Domain.MainModule.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace LandmarkWeb.Models
{
    public class AlphaSearchModelM2
    {
        public AlphaSearchModelM2()
        {
            Init();
        }

        /// <summary>
        /// Public as well as called by the constructor, so a reused model can be put back to its
        /// start state. The result lists are replaced by new instances rather than cleared, so a
        /// list handed out earlier keeps its contents.
        /// </summary>
        public void Init()
        {
            nvRangeErrors = new NameValueCollection();
            this.AlphaSearchType = AlphaSearchModelM2.eAlphaSearchType.NA;
            this.AlphaIndexType = AlphaSearchModelM2.eAlphaIndexType.NA;
            this.ReqSection = this.ReqTownship = this.ReqRange = string.Empty;
            tAlpahSearchResultModelM2 = new List<AlpahSearchResultModelM2>();
            tAlpahSearchBackNextModelM2 = new List<AlpahSearchBackNextModelM2>();
            tAlpahSearchAdditionNames = new List<string>();

            this.ImageByteArray = null;
            ArrayIndexOfDocumentBeingViewed = 0;
            pageCurrentXofYDesc = "Page x of y";
            BookPage = "x of y";
            GoToPage = "";
            GoToBook = "";

        }
        /// <summary>
        /// The member names, not the numbers, reach the service: each search passes
        /// AlphaSearchType.ToString() and AlphaIndexType.ToString(), so renaming a member of this
        /// enum or of eAlphaIndexType changes the strings the queries receive.
        /// </summary>
        public enum eAlphaSearchType
        {
            NA = 0,
            Addition = 1,
            Lands = 2,
            All = 3
        };


        public enum eAlphaIndexType
        {
            NA = 0,
            Deed = 1,
            Mortgage = 2,
            All = 3
        };

        public const string cAdditionDeed = "AdditionDeed";
        public const string cAdditionMortgage = "AdditionMortgage";
        public const string cLandsDeed = "LandsDeed";
        public const string cLandsMortgage = "LandsMortgage";

        //Output
        public List<AlpahSearchResultModelM2> tAlpahSearchResultModelM2 { set; get; } //results
        public List<AlpahSearchBackNextModelM2> tAlpahSearchBackNextModelM2 { set; get; } //results
        public List<string> tAlpahSearchAdditionNames { set; get; } //results

        //Input
        public NameValueCollection nvRangeErrors { get; set; }

        public AlphaSearchModelM2.eAlphaSearchType AlphaSearchType { set; get; }
        public AlphaSearchModelM2.eAlphaIndexType AlphaIndexType { set; get; }
        public string ReqSection { set; get; }
        public string ReqTownship { set; get; }
        public string ReqRange { set; get; }
        public string ReqAddition { set; get; }

        public byte[] ImageByteArray { get; set; }
        public string pageCurrentXofYDesc { get; set; } //used by book/page for the label x of y
        public string BookPage { get; set; } //used by book/page for default value build desc + book + page

        //GoTo Page
        public string GoToPage { get; set; }
        public string GoToBook { get; set; }

        //back/next has a reference into the results of the Back/next
        public int _ArrayIndexOfDocumentBeingViewed;
        public int ArrayIndexOfDocumentBeingViewed
        {
            get { return _ArrayIndexOfDocumentBeingViewed; }
            set { _ArrayIndexOfDocumentBeingViewed = value; }
        }

        /// <summary>
        /// Appends one made-up row numbered after the current count: called on a list of two rows,
        /// it adds ID 3 with texts such as "Section3" and "Book3".
        /// </summary>
        public virtual void TestData()
        {
            int ID = tAlpahSearchResultModelM2.Count + 1;
            AlpahSearchResultModelM2 alpahSearchResultModelM2 = new AlpahSearchResultModelM2(
                                                                    ID,
                                                                    ID,
                                                                    "Section" + ID.ToString(),
                                                                    "Town" + ID.ToString(),
                                                                    "Range" + ID.ToString(),
                                                                    "Book" + ID.ToString(),
                                                                    "Page" + ID.ToString(),
                                                                    "url");

            alpahSearchResultModelM2.AdditionName = "test AdditionName";
            tAlpahSearchResultModelM2.Add(alpahSearchResultModelM2);
        }

        /// <summary>
        /// Clears the error collection and returns its count, so as written it returns 0; being
        /// virtual, a subclass can override it to fill nvRangeErrors before counting.
        /// </summary>
        public virtual int Validate()
        {
            string strVal = string.Empty;
            nvRangeErrors.Clear();

            return nvRangeErrors.Count;
        }

        /// <summary>
        /// Rebuilds the results for an addition search. The service returns the directory rows
        /// matching the search type, index type and trimmed ReqAddition, and each row becomes one
        /// result through a further AlphaPage query. With no service the list is left empty but
        /// still passed to the sort.
        /// </summary>
        public void FindAdditionIndex()
        {
            tAlpahSearchResultModelM2.Clear();
            string holdBook = "";

            IAlphaIndexService alphaIndexService = Main.Instance().AlphaIndexService;
            if (alphaIndexService != null)
            {
                this.ReqAddition = this.ReqAddition.NullSafeTrim();
                string SearchType = AlphaSearchType.ToString();
                string IndexType = AlphaIndexType.ToString();
             
                int i = 0;
                foreach (AlphaPageDirectory alphaPageDirectory in alphaIndexService.GetAlphaPageAdditionsFromAlphaPageDirectory(SearchType, IndexType, this.ReqAddition))
                {
                    i++;
                    holdBook = alphaPageDirectory.Book;
                    CopyPageToAlpahSearchResultAdditions(alphaPageDirectory);
                }
                // Debug.Assert only acts in debug builds; in a release build zero or several
                // matches simply produce zero or several results.
                if (i != 1)
                {
                    System.Diagnostics.Debug.Assert(false, "Should have found one and only one match in the AlphaPageDirectory");
                }
            }

            CustomSortOrder(tAlpahSearchResultModelM2);
        }

        /// <summary>
        /// Doubles each apostrophe so a value stays inside its single-quoted SQL literal: a'b
        /// becomes a''b, which T-SQL reads back as a'b. Null passes through as null, which
        /// string.Format writes as an empty string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns one directory row into one result. The row's book, page, search type and index
        /// type locate the matching AlphaPage row, whose id, image share and image path are copied
        /// in. The new ID is the list count plus one, so IDs run 1, 2, 3 in the order rows are
        /// added.
        /// </summary>
        private void CopyPageToAlpahSearchResultAdditions(AlphaPageDirectory alphaPageDirectory)
        {
            int ID = tAlpahSearchResultModelM2.Count + 1;

            long docID = 0;
            string AdditionName = alphaPageDirectory.AdditionName;
            string Book = alphaPageDirectory.Book;
            string Page = alphaPageDirectory.Page;
            string DocID = "0";
            string ImageShare = "";
            string ImagePath = "";
            string NbSearchType = alphaPageDirectory.NbSearchType;
            string NbIndexType = alphaPageDirectory.NbIndexType;

            int Count = 0;
            IAlphaIndexService service = Main.Instance().AlphaIndexService;

            string freeFormSqlStatement = string.Format("select * from [AlphaPage] with(nolock) where nbBook='{0}' and NbPage='{1}' and [NbSearchType]='{2}' and [NbIndexType]='{3}'", EscapeSqlValue(Book), EscapeSqlValue(Page), EscapeSqlValue(NbSearchType), EscapeSqlValue(NbIndexType));
            // With several matching rows, the id and image fields of the last row win. With none,
            // docID stays 0, DocID stays "0" and the image fields stay empty, and the result is
            // still added.
            foreach (AlphaPage alphaPageItem in service.GetViaFreeFormSqlStatment(freeFormSqlStatement))
            {
                Count++;
                docID = alphaPageItem.Id;
                DocID = docID.ToString();
                ImageShare = alphaPageItem.ImageShare;
                ImagePath = alphaPageItem.ImagePath;
                docID = alphaPageItem.Id;
            }
            if (Count != 1)
            {
                System.Diagnostics.Debug.Assert(false, "we always expect one result");
            }

            AlpahSearchResultModelM2 alpahSearchResultModelM2 = new AlpahSearchResultModelM2(ID, docID, AdditionName, Book, Page, DocID, ImageShare, ImagePath);

            tAlpahSearchResultModelM2.Add(alpahSearchResultModelM2);
        }

        /// <summary>
        /// Rebuilds the results for a lands search by ReqSection, ReqTownship and ReqRange. Each
        /// directory row becomes a result unless it repeats the previous row's section, town, range
        /// and book.
        /// </summary>
        public void FindLandsIndex()
        {
            tAlpahSearchResultModelM2.Clear();
            string holdBook = "";
            string compoundKey = "";

            IAlphaIndexService alphaIndexService = Main.Instance().AlphaIndexService;
            if (alphaIndexService != null)
            {
                foreach (AlphaPageDirectory alphaPageDirectory in alphaIndexService.GetAlphaPageLandsFromAlphaPageDirectory(AlphaSearchType.ToString(), AlphaIndexType.ToString(), ReqSection, ReqTownship, ReqRange))
                {
                    // Section 1, town 2, range 3 and book B7 give the key "123B7". Only the
                    // previous key is remembered, so only adjacent repeats are dropped: rows keyed
                    // A, A, B, A give three results, A, B and A.
                    compoundKey = string.Format("{0}{1}{2}{3}", alphaPageDirectory.Section, alphaPageDirectory.Town, alphaPageDirectory.Range, alphaPageDirectory.Book);
                    if (compoundKey != holdBook)
                    {
                        holdBook = compoundKey;
                        CopyPageToAlpahSearchResultLands(alphaPageDirectory);
                    }
                }
                // LINQ OrderBy is stable and the second call becomes the main key, so this list
                // ends up ordered by normalised page, with book order only breaking ties.
                this.tAlpahSearchBackNextModelM2 = this.tAlpahSearchBackNextModelM2.OrderBy(o => o.BookNumber).OrderBy(o => o.PageNumberNormalied).ToList();

            }

            CustomSortOrder(tAlpahSearchResultModelM2);
        }

        /// <summary>
        /// Takes the first AlphaPage row matched by section, town, range, both types, book and
        /// page. It builds the result with the constructor overload that also takes section, town
        /// and range.
        /// </summary>
        private void CopyPageToAlpahSearchResultLands(AlphaPageDirectory alphaPageDictionary)
        {
            int ID = tAlpahSearchResultModelM2.Count + 1;

            long docID = 0;
            // Convert.ToInt32 turns a null field into 0 and throws FormatException on non-numeric
            // text. A value like "05" becomes 5, and that number, not the original text, goes into
            // the query and the result.
            int Section = Convert.ToInt32(alphaPageDictionary.Section);
            int Town = Convert.ToInt32(alphaPageDictionary.Town);
            int Range = Convert.ToInt32(alphaPageDictionary.Range);
            string Book = alphaPageDictionary.Book;
            string Page = alphaPageDictionary.Page;
            string DocID = "0";
            string ImageShare = "";
            string ImagePath = "";
            string NbSearchType = alphaPageDictionary.NbSearchType;
            string NbIndexType = alphaPageDictionary.NbIndexType;


            IAlphaIndexService service = Main.Instance().AlphaIndexService;

            string freeFormSqlStatement = string.Format("select * from [AlphaPage] with(nolock) where NBSection='{0}' and NbTown='{1}' and NbRange='{2}'and [NbSearchType]='{3}' and [NbIndexType]='{4}' and nbbook = '{5}' and nbpage = '{6}'", Section, Town, Range, EscapeSqlValue(NbSearchType), EscapeSqlValue(NbIndexType), EscapeSqlValue(alphaPageDictionary.Book), EscapeSqlValue(alphaPageDictionary.Page));

            // FirstOrDefault keeps only the first row; with no row, docID stays 0, DocID stays "0"
            // and the image fields stay empty.
            AlphaPage alphaPageItem = service.GetViaFreeFormSqlStatment(freeFormSqlStatement).FirstOrDefault();
            if (alphaPageItem != null)
            {
                docID = alphaPageItem.Id;
                DocID = docID.ToString();
                ImageShare = alphaPageItem.ImageShare;
                ImagePath = alphaPageItem.ImagePath;
            }

            AlpahSearchResultModelM2 alpahSearchResultModelM2 = new AlpahSearchResultModelM2(ID, docID, Section.ToString(), Town.ToString(), Range.ToString(), Book, Page, DocID, ImageShare, ImagePath);

            tAlpahSearchResultModelM2.Add(alpahSearchResultModelM2);
        }

        /// <summary>
        /// Fills the back/next list with every AlphaPage of one book for the current search and
        /// index types, replacing whatever the list held; the results list is untouched.
        /// </summary>
        public void GetAlphaIndexByBook(string book)
        {
            tAlpahSearchBackNextModelM2.Clear();

            IAlphaIndexService alphaIndexService = Main.Instance().AlphaIndexService;
            if (alphaIndexService != null)
            {
                foreach (AlphaPage alphaPage in alphaIndexService.GetAlphaIndexByBook(AlphaSearchType.ToString(), AlphaIndexType.ToString(), book))
                {
                    CopyPageToAlpahSearchBackNext(alphaPage);
                }
            }
            this.tAlpahSearchBackNextModelM2 = this.tAlpahSearchBackNextModelM2.OrderBy(o => o.BookNumber).OrderBy(o => o.PageNumberNormalied).ToList();
        }

        private void CopyPageToAlpahSearchBackNext(AlphaPage alphaPage)
        {
            AlpahSearchBackNextModelM2 alpahSearchBackNextModelM2 = new AlpahSearchBackNextModelM2(
                    alphaPage.Id,
                    alphaPage.NbBook,
                    alphaPage.NbPage,
                    alphaPage.ImageShare,
                    alphaPage.ImagePath
                );

            tAlpahSearchBackNextModelM2.Add(alpahSearchBackNextModelM2);
        }

        /// <summary>
        /// Lists every page of one book as results. It passes the All value of each type enum of
        /// AlphaSearchModel, so this model's own AlphaSearchType and AlphaIndexType play no part.
        /// </summary>
        public void FindAlpahSearchBook(string book)
        {
            tAlpahSearchResultModelM2.Clear();

            IAlphaIndexService alphaIndexService = Main.Instance().AlphaIndexService;
            if (alphaIndexService != null)
            {
                this.ReqAddition = this.ReqAddition.NullSafeTrim();
                foreach (AlphaPage alphaPage in alphaIndexService.GetAlphaIndexByBook(AlphaSearchModel.eAlphaSearchType.All.ToString(), AlphaSearchModel.eAlphaIndexType.All.ToString(), book))
                    {
                        CopyPageToAlpahSearchResultBooks(alphaPage);
                    }
            }
            // Reorders the existing back/next list by normalised page only; the results filled
            // above are ordered by CustomSortOrder.
            this.tAlpahSearchBackNextModelM2 = this.tAlpahSearchBackNextModelM2.OrderBy(o => o.PageNumberNormalied).ToList();

            CustomSortOrder(tAlpahSearchResultModelM2);
        }

        /// <summary>
        /// The AlphaPage row already carries id, additions, book, page and image fields, so the
        /// result is built straight from it with no further query; ID is again the list count plus
        /// one.
        /// </summary>
        private void CopyPageToAlpahSearchResultBooks(AlphaPage alphaPage)
        {
            int ID = tAlpahSearchResultModelM2.Count + 1;

            long docID = alphaPage.Id;
            string AdditionName = alphaPage.NbAdditions;
            string Book = alphaPage.NbBook;
            string Page = alphaPage.NbPage;
            string DocID = docID.ToString();

            AlpahSearchResultModelM2 alpahSearchResultModelM2 = new AlpahSearchResultModelM2(ID,
                docID,
                AdditionName,
                Book,
                Page,
                DocID,
                alphaPage.ImageShare,
                alphaPage.ImagePath);

            tAlpahSearchResultModelM2.Add(alpahSearchResultModelM2);
        }

        /// <summary>
        /// Sorts in place, and only when the special book character setting is non-empty; otherwise
        /// results keep the order they were added in. List.Sort is not stable, so results that
        /// compare equal may trade places.
        /// </summary>
        private void CustomSortOrder(List<AlpahSearchResultModelM2> tAlpahSearchResultModelM2)
        {
            //The book special character displays the book before other alphanumeric characters.
            //For example if you enter an * the book displays before books that start with an A or a 1.
            if (Main.Instance().GetSettingValue.WebAlphaSearchSpecialBookCharacter != string.Empty)
            {
                tAlpahSearchResultModelM2.Sort(new Comparison<AlpahSearchResultModelM2>(CompareBookAndPageSpecialOrder));
            }
        }

        /// <summary>
        /// Orders results by a combined book and page key and lifts keys that start with the
        /// special character ahead of the rest. Book and page are lower-cased and trimmed first, so
        /// case and outer spaces do not affect the order.
        /// </summary>
        int CompareBookAndPageSpecialOrder(AlpahSearchResultModelM2 x, AlpahSearchResultModelM2 y)
        {
            // strip any ', if left at will mess up the alphabet order if order by requires an instring to work
            string WebAlphaSearchSpecialBookCharacter = Main.Instance().GetSettingValue.WebAlphaSearchSpecialBookCharacter.NullSafeTrimToLower().Replace("'", "");

            string BookNumberX = x.BookNumber.ToLower().Trim();
            string BookNumberY = y.BookNumber.ToLower().Trim();
            string PageNumberX = x.PageNumber.ToLower().Trim();
            string PageNumberY = y.PageNumber.ToLower().Trim();

            // Books are padded with zeros on the right and pages with zeros on the left to nine
            // characters. For example, book "12" with page "7" gives "120000000" followed by
            // "000000007". Values of nine or more characters are left as they are, which moves
            // where the page starts in the key.
            const int LEGACY_FIELD_WIDTH = 9;
            while (BookNumberX.Length < LEGACY_FIELD_WIDTH)
            {
                BookNumberX += "0";
            }
            while (BookNumberY.Length < LEGACY_FIELD_WIDTH)
            {
                BookNumberY += "0";
            }

            while (PageNumberX.Length < LEGACY_FIELD_WIDTH)
            {
                PageNumberX = "0" + PageNumberX;
            }
            while (PageNumberY.Length < LEGACY_FIELD_WIDTH)
            {
                PageNumberY = "0" + PageNumberY;
            }

            string compoundX = string.Format("{0}{1}", BookNumberX, PageNumberX);
            string compoundY = string.Format("{0}{1}", BookNumberY, PageNumberY);
            int res = 0;
            // string.Compare here follows the current culture's rules, not ordinal character
            // order.
            res = string.Compare(compoundX, compoundY);
            // The setting is lower-cased, trimmed and stripped of apostrophes to match the
            // lower-cased key. If that leaves it empty, StartsWith is true for both sides and the
            // plain comparison stands.
            bool xhasSpecial = compoundX.StartsWith(WebAlphaSearchSpecialBookCharacter);
            bool yhasSpecial = compoundY.StartsWith(WebAlphaSearchSpecialBookCharacter);

            // When exactly one side starts with the special character, that side goes first: -1
            // puts x ahead, 1 puts y ahead. When both do, the plain comparison decides.
            if (xhasSpecial || yhasSpecial)
            {

                if (xhasSpecial && !yhasSpecial)
                {
                    res = -1;
                }
                else if (!xhasSpecial && yhasSpecial)
                {
                    res = 1;
                }
                else
                {
                    res = string.Compare(compoundX, compoundY);
                }
            }

            return res;
        }
    }
}
