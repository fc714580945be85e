/*
 * Holds one row of a search result: its line number and document id, where the property lies
 * (section, township and range, an addition name, or both), its book and page, a view URL and an
 * image share and path. Each constructor first calls Init, so every string starts empty and any
 * field the constructor does not take stays empty rather than null. Text inputs are trimmed
 * through NullSafeTrim, while the image share and path are also upper-cased. A second class
 * carries the book, page and image location of one document, plus an integer page number computed
 * from the page text.
 */
using System;
using System.Web;
using Landmark.ServiceAgents;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models
{
    /// <summary>
    /// One result row; the three overloads differ only in which location fields they fill.
    /// </summary>
    public class AlpahSearchResultModel
    {
        /// <summary>
        /// Leaves every string empty and both numbers zero.
        /// </summary>
        public AlpahSearchResultModel()
        {
            Init();
        }

        /// <summary>
        /// Section/township/range form: AdditionName stays empty because Init set it and nothing
        /// here changes it.
        /// </summary>
        public AlpahSearchResultModel(int lineNumber,
                                      long documentId,
                                      string section,
                                      string township,
                                      string range,
                                      string booknumber,
                                      string pageNumber,
                                      string viewUrl,
                                      string imageShare,
                                      string imagePath)
        {
            // Init runs first, so the fields not passed in end up as empty strings and are never
            // null.
            Init();
            LineNumber = lineNumber;
            DocumentId = documentId;
            Section = StringExtensions.NullSafeTrim(section);
            Township = StringExtensions.NullSafeTrim(township);
            Range = StringExtensions.NullSafeTrim(range);
            BookNumber = StringExtensions.NullSafeTrim(booknumber);
            PageNumber = StringExtensions.NullSafeTrim(pageNumber);
            ViewUrl = StringExtensions.NullSafeTrim(viewUrl);
            // Only the image share and path are upper-cased. A share passed as " \\srv\img " is
            // stored as "\\SRV\IMG"; the other fields are only trimmed.
            ImageShare = StringExtensions.NullSafeTrimToUpper(imageShare);
            ImagePath = StringExtensions.NullSafeTrimToUpper(imagePath);
        }

        /// <summary>
        /// Addition-name form: Section, Township and Range remain empty from Init.
        /// </summary>
        public AlpahSearchResultModel(int lineNumber,
                                      long documentId,
                                      string additionName,
                                      string bookNumber,
                                      string pageNumber, 
                                      string viewUrl,
                                      string imageShare,
                                      string imagePath)
        {
            Init();
            LineNumber = lineNumber;
            DocumentId = documentId;
            AdditionName = StringExtensions.NullSafeTrim(additionName);
            BookNumber = StringExtensions.NullSafeTrim(bookNumber);
            PageNumber = StringExtensions.NullSafeTrim(pageNumber);
            ViewUrl = StringExtensions.NullSafeTrim(viewUrl);
            ImageShare = StringExtensions.NullSafeTrimToUpper(imageShare);
            ImagePath = StringExtensions.NullSafeTrimToUpper(imagePath);
        }

        /// <summary>
        /// Combined form: the only overload that fills both the addition name and
        /// section/township/range.
        /// </summary>
        public AlpahSearchResultModel(int lineNumber,
                                      long documentId, 
                                      string additionName, 
                                      string bookNumber, 
                                      string pageNumber,
                                      string viewUrl,
                                      string imageShare,
                                      string imagePath,
                                      string section, 
                                      string township, 
                                      string range)
        {
            Init();
            LineNumber = lineNumber;
            DocumentId = documentId;
            AdditionName = StringExtensions.NullSafeTrim(additionName);
            BookNumber = StringExtensions.NullSafeTrim(bookNumber);
            PageNumber = StringExtensions.NullSafeTrim(pageNumber);
            Section = StringExtensions.NullSafeTrim(section);
            Township = StringExtensions.NullSafeTrim(township);
            Range = StringExtensions.NullSafeTrim(range);
            ViewUrl = StringExtensions.NullSafeTrim(viewUrl);
            ImageShare = StringExtensions.NullSafeTrimToUpper(imageShare);
            ImagePath = StringExtensions.NullSafeTrimToUpper(imagePath); 
        }

        /// <summary>
        /// Public, so a caller can also use it to reset an existing instance to its empty state.
        /// </summary>
        public void Init()
        {
            LineNumber = 0;
            DocumentId = 0;
            // The chained assignment gives all six properties the same empty string.
            Section = Township = Range = BookNumber = PageNumber = ViewUrl = string.Empty;
            AdditionName = string.Empty;
            ImagePath = ImageShare = string.Empty;
        }

        public int LineNumber { get; set; }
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
    /// Book, page and image location of one document, with the page also kept as an int.
    /// </summary>
    public class AlpahSearchBackNextModel
    {
        /// <summary>
        /// Unlike AlpahSearchResultModel, the strings are stored exactly as passed, with no
        /// trimming and no null replacement.
        /// </summary>
        public AlpahSearchBackNextModel(long documentid, string booknumber, string pagenumber, string imageshare, string imagepath)
        {
            DocumentId = documentid;
            BookNumber = booknumber;
            PageNumber = pagenumber;
            // Reads PageNumber after it has been assigned, so the assignment order matters here.
            PageNumberNormalied = StringExtensions.StringToIntSurpressLetters(PageNumber);
            ImageShare = imageshare;
            ImagePath = imagepath;
        }
        public long DocumentId { get; set; }
        public string BookNumber { get; set; }
        public string PageNumber { get; set; }
        public int PageNumberNormalied { get; set; }
        public string ImageShare { get; set; }
        public string ImagePath { get; set; }
    }
}
