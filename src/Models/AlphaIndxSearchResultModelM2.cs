/*
 * Holds result rows for book-index searches and a lighter record for moving back and forth between
 * pages. Every result constructor calls Init first, so any field it does not take stays an empty
 * string or zero rather than null. The three constructors differ only in whether they take
 * section, township and range, an addition name, or both. Text fields pass through NullSafeTrim,
 * while ImageShare and ImagePath pass through NullSafeTrimToUpper.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models
{
    public class AlpahSearchResultModelM2
    {
        public AlpahSearchResultModelM2()
        {
            Init();
        }

        public AlpahSearchResultModelM2(int lineNumber, long documentId,
                                        String section, String township, String range,
                                        String booknumber, String pageNumber, String viewUrl, 
                                        String imageShare, String imagePath)
        {
            // Init runs before the assignments, so AdditionName, which this overload does not
            // take, ends up empty.
            Init();
            this.LineNumber = lineNumber;
            this.DocumentId = documentId;
            this.Section = section.NullSafeTrim();
            this.Township = township.NullSafeTrim();
            this.Range = range.NullSafeTrim();
            this.BookNumber = booknumber.NullSafeTrim();
            this.PageNumber = pageNumber.NullSafeTrim();
            this.ViewUrl = viewUrl.NullSafeTrim();
            this.ImageShare = imageShare.NullSafeTrimToUpper();
            this.ImagePath = imagePath.NullSafeTrimToUpper();
        }

        /// <summary>
        /// This overload takes an addition name instead of section, township and range, which stay
        /// empty.
        /// </summary>
        public AlpahSearchResultModelM2(int lineNumber, long documentId,
                                        String additionName,
                                        String bookNumber, String pageNumber, String viewUrl,
                                        String imageShare, String imagePath)
        {
            Init();
            this.LineNumber = lineNumber;
            this.DocumentId = documentId;

            this.AdditionName = additionName.NullSafeTrim();

            this.BookNumber = bookNumber.NullSafeTrim();
            this.PageNumber = pageNumber.NullSafeTrim();
            this.ViewUrl = viewUrl.NullSafeTrim();
            this.ImageShare = imageShare.NullSafeTrimToUpper();
            this.ImagePath = imagePath.NullSafeTrimToUpper();
        }

        /// <summary>
        /// This overload takes the addition name together with section, township and range, and
        /// here those three come after the image arguments.
        /// </summary>
        public AlpahSearchResultModelM2(int lineNumber, long documentId,
                                        String additionName,
                                        String bookNumber, String pageNumber, String viewUrl,
                                        String imageShare, String imagePath,
                                        String section, String township, String range)
        {
            Init();
            this.LineNumber = lineNumber;
            this.DocumentId = documentId;

            this.AdditionName = additionName.NullSafeTrim();

            this.BookNumber = bookNumber.NullSafeTrim();
            this.PageNumber = pageNumber.NullSafeTrim();
            this.Section = section.NullSafeTrim();
            this.Township = township.NullSafeTrim();
            this.Range = range.NullSafeTrim();
            this.ViewUrl = viewUrl.NullSafeTrim();
            this.ImageShare = imageShare.NullSafeTrimToUpper();
            this.ImagePath = imagePath.NullSafeTrimToUpper();
        }


        /// <summary>
        /// Init is public, so calling it later wipes every value that a constructor set.
        /// </summary>
        public void Init()
        {
            this.LineNumber = 0;
            this.DocumentId = 0;
            this.PageNumber = string.Empty;
            this.ViewUrl = string.Empty;
            this.BookNumber = string.Empty;
            this.Range = string.Empty;
            this.Township = string.Empty;
            this.Section = string.Empty;
            this.AdditionName = string.Empty;
            this.ImagePath = string.Empty;
            this.ImageShare = string.Empty;
        }

        /// <summary>
        /// the number line within collection; used for front-end next/back navigation
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// for direct link to PublicDocSearchRreslet/ViewDocument/{DocumentId}
        /// </summary>
        public long DocumentId { get; set; }

        public string Section { get; set; }

        public string Township { get; set; }

        public string Range { get; set; }

        public string BookNumber { get; set; }

        public string PageNumber { get; set; }

        public string ViewUrl { get; set; }

        public string AdditionName { get; set; }

        public string ImageShare { get; set; }

        public string ImagePath { get; set; }
    }

    /// <summary>
    /// Unlike the result rows, this record stores BookNumber, PageNumber and ImagePath exactly as
    /// given, and only ImageShare goes through NullSafeTrim.
    /// </summary>
    public class AlpahSearchBackNextModelM2
    {
        public AlpahSearchBackNextModelM2(long documentid, String booknumber, String pagenumber, String imageshare, String imagepath)
        {
            this.DocumentId = documentid;
            this.BookNumber = booknumber;
            this.PageNumber = pagenumber;
            // StringToIntSurpressLetters turns the stored page number into an int. This line reads
            // the PageNumber property, so moving it above that assignment would pass null instead.
            this.PageNumberNormalied = this.PageNumber.StringToIntSurpressLetters();
            this.ImageShare = imageshare.NullSafeTrim();
            this.ImagePath = imagepath;
        }

        /// <summary>
        /// for direct link to PublicDocSearchRreslet/ViewDocument/{DocumentId}
        /// </summary>
        public long DocumentId { get; set; }

        public string BookNumber { get; set; }

        public string PageNumber { get; set; }

        /// <summary>
        /// Integer form of PageNumber, set once in the constructor; changing PageNumber later does
        /// not update it.
        /// </summary>
        public int PageNumberNormalied { get; set; }

        public string ImageShare { get; set; }

        public string ImagePath { get; set; }
    }
}
