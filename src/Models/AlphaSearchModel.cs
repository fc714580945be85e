/*
 * Holds the state of an alphabetical index search and fills it from the AlphaIndexService obtained
 * through Main.Instance(). FindAdditionIndex, FindLandsIndex and FindAlpahSearchBook each clear
 * tAlpahSearchResultModel, read AlphaPage rows from the service, copy them into result rows
 * numbered from 1, and then pass the list to CustomSortOrder. GetAlphaIndexByBook fills
 * tAlpahSearchBackNextModel instead. FindAdditionIndex, FindLandsIndex and GetAlphaIndexByBook
 * send AlphaSearchType and AlphaIndexType to the service by name, so both should be set before
 * those calls, while FindAlpahSearchBook always sends All for both. When the service is null, each
 * find method leaves its list empty.
 */
using Landmark.Domain.MainModule.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace LandmarkWeb.Models
{
    public class AlphaSearchModel
    {
        public AlphaSearchModel()
        {
            Init();
        }

        /// <summary>
        /// Resets every list, the error collection and the viewer fields to their starting values
        /// and puts placeholder text in the page and book labels; ReqAddition is not touched here.
        /// </summary>
        public void Init()
        {
            nvRangeErrors = new System.Collections.Specialized.NameValueCollection();
            AlphaSearchType = eAlphaSearchType.NA;
            AlphaIndexType = eAlphaIndexType.NA;
            ReqSection = ReqTownship = ReqRange = string.Empty;
            tAlpahSearchResultModel = new List<AlpahSearchResultModel>();
            tAlpahSearchBackNextModel = new List<AlpahSearchBackNextModel>();
            tAlpahSearchAdditionNames = new List<string>();
            ImageByteArray = null;
            ArrayIndexOfDocumentBeingViewed = 0;
            pageCurrentXofYDesc = "Page x of y";
            BookPage = "x of y";
            GoToPage = "";
            GoToBook = "";
        }

        public List<AlpahSearchResultModel> tAlpahSearchResultModel { get; set; }
        public List<AlpahSearchBackNextModel> tAlpahSearchBackNextModel { get; set; }
        public List<string> tAlpahSearchAdditionNames { get; set; }

        public System.Collections.Specialized.NameValueCollection nvRangeErrors { get; set; }

        public eAlphaSearchType AlphaSearchType { get; set; }
        /// <summary>
        /// Members reach the service by name through ToString(), not by number, so renaming a
        /// member changes the value the query receives.
        /// </summary>
        public enum eAlphaSearchType
        {
            NA = 0,
            Addition = 1,
            Lands = 2,
            All = 3,
        }

        public const string cAdditionDeed = "AdditionDeed";
        public const string cAdditionMortgage = "AdditionMortgage";

        public const string cLandsDeed = "LandsDeed";
        public const string cLandsMortgage = "LandsMortgage";

        public eAlphaIndexType AlphaIndexType { get; set; }
        /// <summary>
        /// As with eAlphaSearchType, the member name such as "Deed" is what the service receives.
        /// </summary>
        public enum eAlphaIndexType
        {
            NA = 0,
            Deed = 1,
            Mortgage = 2,
            All = 3,
        }

        public string ReqSection { get; set; }
        public string ReqTownship { get; set; }
        public string ReqRange { get; set; }
        public string ReqAddition { get; set; }

        public byte[] ImageByteArray { get; set; }
        public string pageCurrentXofYDesc { get; set; }
        public string BookPage { get; set; }
        public string GoToPage { get; set; }
        public string GoToBook { get; set; }
        /// <summary>
        /// Backing field for ArrayIndexOfDocumentBeingViewed; because it is public, it can be
        /// written directly as well as through the property.
        /// </summary>
        public int _ArrayIndexOfDocumentBeingViewed;
        public int ArrayIndexOfDocumentBeingViewed { get { return _ArrayIndexOfDocumentBeingViewed; } set { _ArrayIndexOfDocumentBeingViewed = value; } }

        /// <summary>
        /// Appends one placeholder row built from the next 1-based row number; with two rows
        /// already present it adds row 3 with "Section3", "Town3", "Range3", "Book3" and "Page3".
        /// </summary>
        virtual public void TestData()
        {
            int iRows = tAlpahSearchResultModel.Count + 1;
            AlpahSearchResultModel tModel = new AlpahSearchResultModel
            (
                  iRows,

                  iRows,
                  "Section" + iRows.ToString(),
                  "Town" + iRows.ToString(),
                  "Range" + iRows.ToString(),
                  "Book" + iRows.ToString(),
                  "Page" + iRows.ToString(),
                  "url"
            );
            tModel.AdditionName = "test AdditionName";

            tAlpahSearchResultModel.Add(tModel);
        }

        /// <summary>
        /// Clears nvRangeErrors and returns its count, which is zero here because nothing is added
        /// after the clear; because the method is virtual, an override can record range errors.
        /// </summary>
        virtual public int Validate()
        {
            string strValue = string.Empty;
            nvRangeErrors.Clear();

            return nvRangeErrors.Count;
        }

        public void FindAdditionIndex()
        {
            tAlpahSearchResultModel.Clear();
            string lastValue = "";

            var StoredProc = Main.Instance().AlphaIndexService;
            if (StoredProc != null)
            {
                // Trims the requested addition name before it is sent to the service as the search
                // value.
                ReqAddition = ReqAddition.NullSafeTrim();
                foreach (AlphaPage oData in StoredProc.GetAlphaPageAdditions(AlphaSearchType.ToString(), AlphaIndexType.ToString(), ReqAddition))
                {
                    // Keeps only the first row of each run of consecutive rows with the same book,
                    // so books A, A, B, A give three results; repeats that are not adjacent are
                    // not merged.
                    if (oData.NbBook != lastValue)
                    {
                        lastValue = oData.NbBook;
                        CopyPageToAlpahSearchResultAdditions(oData);
                    }
                }
            }

            // Reorders only when the special book character setting is non-empty; otherwise the
            // service order, after duplicates are dropped, is kept.
            CustomSortOrder(tAlpahSearchResultModel);
        }


        private void CopyPageToAlpahSearchResultAdditions(AlphaPage alphaPage)
        {
            // Row numbers are 1-based and follow insertion order, so the first kept page gets 1.
            // The document id also serves as the row's URL value.
            int iRows = tAlpahSearchResultModel.Count + 1;
            long iDocumentID = alphaPage.Id;
            string iAdditionName = alphaPage.NbAdditions;
            string iBook = alphaPage.NbBook;
            string iPage = alphaPage.NbPage;
            string iURL = iDocumentID.ToString();
            AlpahSearchResultModel tModel = new AlpahSearchResultModel
            (
                  iRows,

                  iDocumentID,
                  iAdditionName,
                  iBook,
                  iPage,
                  iURL,

                alphaPage.ImageShare,
                alphaPage.ImagePath
            );

            tAlpahSearchResultModel.Add(tModel);
        }

        public void FindLandsIndex()
        {
            tAlpahSearchResultModel.Clear();
            string lastValue = "";
            string iThisvalue = "";
            var StoredProc = Main.Instance().AlphaIndexService;
            if (StoredProc != null)
            {
                // Section, township and range are sent exactly as they were entered, without
                // trimming.
                foreach (AlphaPage oData in StoredProc.GetAlphaPageLands(AlphaSearchType.ToString(), AlphaIndexType.ToString(), ReqSection, ReqTownship, ReqRange))
                {
                    // Builds the duplicate key by joining section, town, range and book with no
                    // separator; a row is kept only when this key differs from the key of the
                    // previous row.
                    iThisvalue = string.Format("{0}{1}{2}{3}", oData.NbSection, oData.NbTown, oData.NbRange, oData.NbBook);

                    if (iThisvalue != lastValue)
                    {
                        lastValue = iThisvalue;
                        CopyPageToAlpahSearchResultLands(oData);
                    }
                }

                tAlpahSearchBackNextModel = tAlpahSearchBackNextModel.OrderBy(o => o.BookNumber).OrderBy(o => o.PageNumberNormalied).ToList();
            }

            CustomSortOrder(tAlpahSearchResultModel);
        }

        private void CopyPageToAlpahSearchResultLands(AlphaPage alphaPage)
        {
            int iRows = tAlpahSearchResultModel.Count + 1;
            long iDocumentID = alphaPage.Id;
            // Convert.ToInt32 normalises the numeric fields, so a section of "07" is shown as "7";
            // a non-numeric value throws FormatException and ends the search.
            int iSection = Convert.ToInt32(alphaPage.NbSection);
            int iTown = Convert.ToInt32(alphaPage.NbTown);
            int iRange = Convert.ToInt32(alphaPage.NbRange);
            string iBook = alphaPage.NbBook;
            string iPage = alphaPage.NbPage;
            string iURL = iDocumentID.ToString();
            AlpahSearchResultModel tModel = new AlpahSearchResultModel
            (
                  iRows,
                  iDocumentID,

                  iSection.ToString(),
                  iTown.ToString(),
                  iRange.ToString(),

                  iBook,
                  iPage,
                  iURL,
                alphaPage.ImageShare,
                alphaPage.ImagePath
           );

            tAlpahSearchResultModel.Add(tModel);
        }

        /// <summary>
        /// Fills the back/next list with every page of the given book for the current search and
        /// index types, without dropping duplicates.
        /// </summary>
        public void GetAlphaIndexByBook(string book)
        {
            tAlpahSearchBackNextModel.Clear();

            var StoredProc = Main.Instance().AlphaIndexService;
            if (StoredProc != null)
            {
                foreach (AlphaPage oData in StoredProc.GetAlphaIndexByBook(AlphaSearchType.ToString(), AlphaIndexType.ToString(), book))
                {
                    CopyPageToAlpahSearchBackNext(oData);
                }
            }

            // The second OrderBy sorts the whole sequence again, so the final order is by
            // PageNumberNormalied, and equal pages stay in book order because LINQ ordering is
            // stable.
            tAlpahSearchBackNextModel = tAlpahSearchBackNextModel.OrderBy(o => o.BookNumber).OrderBy(o => o.PageNumberNormalied).ToList();
        }

        private void CopyPageToAlpahSearchBackNext(AlphaPage alphaPage)
        {
            // Back/next entries carry only the id, book, page and image location, with no row
            // number.
            AlpahSearchBackNextModel tModel = new AlpahSearchBackNextModel
            (
                  alphaPage.Id,
                  alphaPage.NbBook,
                  alphaPage.NbPage,
                alphaPage.ImageShare,
                alphaPage.ImagePath
            );

            tAlpahSearchBackNextModel.Add(tModel);
        }

        public void FindAlpahSearchBook(string book)
        {
            tAlpahSearchResultModel.Clear();

            var StoredProc = Main.Instance().AlphaIndexService;
            if (StoredProc != null)
            {
                ReqAddition = ReqAddition.NullSafeTrim();
                // Queries across all search and index types, whatever the model's current
                // AlphaSearchType and AlphaIndexType are.
                foreach (AlphaPage oData in StoredProc.GetAlphaIndexByBook(eAlphaSearchType.All.ToString(),  eAlphaIndexType.All.ToString(), book))
                {
                    CopyPageToAlpahSearchResultBooks(oData);
                }
            }

            tAlpahSearchBackNextModel = tAlpahSearchBackNextModel.OrderBy(o => o.PageNumberNormalied).ToList();
            CustomSortOrder(tAlpahSearchResultModel);
        }

        private void CopyPageToAlpahSearchResultBooks(AlphaPage alphaPage)
        {
            int iRows = tAlpahSearchResultModel.Count + 1;
            long iDocumentID = alphaPage.Id;
            string iAdditionName = alphaPage.NbAdditions;
            string iBook = alphaPage.NbBook;
            string iPage = alphaPage.NbPage;
            string iURL = iDocumentID.ToString();
            AlpahSearchResultModel tModel = new AlpahSearchResultModel
            (
                iRows,
                iDocumentID,
                iAdditionName,
                iBook,
                iPage,
                iURL,
                alphaPage.ImageShare,
                alphaPage.ImagePath
            );

            tAlpahSearchResultModel.Add(tModel);
        }

        /// <summary>
        /// The parameter has the same name as the property and hides it, but callers pass that
        /// property, so the sort happens in place on the model's own list.
        /// </summary>
        private void CustomSortOrder(List<AlpahSearchResultModel>  tAlpahSearchResultModel)
        {
            if ( Main.Instance().GetSettingValue.WebAlphaSearchSpecialBookCharacter != string.Empty)
            {
                // List.Sort is not stable, so rows that compare as equal may change their relative
                // order.
                tAlpahSearchResultModel.Sort(CompareBookAndPageSpecialOrder);
            }
        }

        /// <summary>
        /// Compares two rows by a combined book-and-page key and puts rows whose key starts with
        /// the configured special characters ahead of all other rows.
        /// </summary>
        private int CompareBookAndPageSpecialOrder(AlpahSearchResultModel x, AlpahSearchResultModel y)
        {
            // The setting is read again on every comparison and is trimmed, lower-cased and
            // stripped of apostrophes before it is used as a prefix; a setting of "'z'" gives the
            // prefix "z".
            string specialOrderChars = Main.Instance().GetSettingValue.WebAlphaSearchSpecialBookCharacter.NullSafeTrimToLower().Replace("'", "");

            string x1 = x.BookNumber.ToLower().Trim();
            string y1 = y.BookNumber.ToLower().Trim();

            string x2 = x.PageNumber.ToLower().Trim();
            string y2 = y.PageNumber.ToLower().Trim();

            while (x1.Length < 9) x1 = x1 + "0";
            while (y1.Length < 9) y1 = y1 + "0";

            while (x2.Length < 9) x2 = "0" + x2;
            while (y2.Length < 9) y2 = "0" + y2;

            // Books are padded with zeros on the right and pages with zeros on the left to nine
            // characters, so book "b12" with page "7" gives "b12000000000000007"; padding pages on
            // the left makes page 7 sort before page 12.
            string X = x1 + x2;
            string Y = y1 + y2;

            Int32 result = 0;

            result = string.Compare(X, Y);
            // A row is special when its combined key begins with the whole prefix; with prefix
            // "z", book "z5" is special and book "a5" is not.
            bool X1IsSpecial = X.StartsWith(specialOrderChars);
            bool Y1IsSpecial = Y.StartsWith(specialOrderChars);

            // When exactly one row is special it sorts first; when both or neither are special,
            // the culture-sensitive string comparison decides.
            if (X1IsSpecial || Y1IsSpecial)
            {
                if (X1IsSpecial && !Y1IsSpecial)
                {
                    result = -1;
                }
                else if (!X1IsSpecial && Y1IsSpecial)
                {
                    result = 1;
                }
                else
                {
                    result = string.Compare(X, Y);
                }
            }
            return result;
        }
    }
}
