/*
 * Holds the state of a book-index page viewer. Static helpers look up an index by name, fetch one
 * of its pages by sequence number, by search criteria or as the last page, and turn a page into a
 * PNG stream. Each helper goes through the AlphaIndexService from Main.Instance(). FindAlphaIndex
 * runs first, because the page helpers need the loaded index it returns.
 */
using Landmark.Domain.MainModule.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

namespace LandmarkWeb.Models
{
    /// <summary>
    /// Adds no members of its own to AlphaIndexModel.
    /// </summary>
    public class AlphaIndexLandModel : AlphaIndexModel
    {
        public AlphaIndexLandModel()
            : base()
        {
        }
    }

    public class AlphaIndexModel : BasicReport
    {
        /// <summary>
        /// Placeholder text used both as the default selection and as the first entry in the index
        /// list.
        /// </summary>
        public const string cDefaultAlpahIndex = "- Select one -";

        public AlphaIndexModel()
            : base()
        {
            SelectedAlpahIndex = string.Empty;
            DefaultToSelectedAlphaIndex = cDefaultAlpahIndex;
            selectedCriteria = string.Empty;
            // Navigation mode defaults to 1, while the page counters and the X-of-Y text start at
            // zero.
            selectedPageNavigateBy = 1;
            pageCurrent = 0;
            pageDesired = 0;
            pageCurrentXofYDesc = "0 of 0";
            imageUrl = string.Empty;
        }

        public string DefaultToSelectedAlphaIndex { get; set; }

        [Display(Name = "Book Indexes")]
        public string SelectedAlpahIndex { get; set; }

        public IEnumerable<AlphaIndex> bookIndexesDescription { get; set; }

        /// <summary>
        /// Fills the index list only once, and a non-empty list is left as it is. Otherwise the
        /// list becomes the placeholder entry followed by every index from the service, each loaded
        /// for status and page count and with its status lowercased.
        /// </summary>
        public void LoadBookIndexes()
        {
            if ((null == bookIndexesDescription) || (bookIndexesDescription.Count() == 0))
            {
                AlphaIndex index = new AlphaIndex();

                index.Name = cDefaultAlpahIndex;
                index.Status = "scan only";
                index.PageCount = 0;

                List<AlphaIndex> list = new List<AlphaIndex>();
                list.Add(index);

                var service = Main.Instance().AlphaIndexService;
                foreach (AlphaIndex a in service.GetIndexes())
                {
                    service.LoadIndex(a);  // needed to get status and page count
                    a.Status = a.Status.ToLower();
                    list.Add(a);
                }

                bookIndexesDescription = list;
            }
        }
        
        /// <summary>
        /// Returns the first index whose name matches case-insensitively under the current culture,
        /// loaded so that its status and PageCount are set. Returns null if no index matches or the
        /// service is absent.
        /// </summary>
        public static AlphaIndex FindAlphaIndex(string selectedBook)
        {
            AlphaIndex alphaIndex = null;
            var service = Main.Instance().AlphaIndexService;

            if (null != service)
            {
                foreach (AlphaIndex a in service.GetIndexes())
                {
                    if (string.Equals(selectedBook, a.Name, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        alphaIndex = a;
                        service.LoadIndex(alphaIndex);  // needed to get status and page count
                        break;
                    }
                }
            }

            return alphaIndex;
        }

        /// <summary>
        /// Returns null without calling the service when no index is given.
        /// </summary>
        public static AlphaPage FindAlphaPage(AlphaIndex alphaIndex, int desiredPageNumber)
        {
            AlphaPage desiredPage = null;

            if (null != alphaIndex)
            {
                desiredPage = Main.Instance().AlphaIndexService.GetBySequenceNumber(alphaIndex, desiredPageNumber);
            }

            return desiredPage;
        }

        public static AlphaPage FindAlphaPage(AlphaIndex alphaIndex, string criteria)
        {
            AlphaPage desiredPage = null;

            if (null != alphaIndex)
            {
                desiredPage = Main.Instance().AlphaIndexService.GetByIndex(alphaIndex, criteria);
            }

            return desiredPage;
        }

        /// <summary>
        /// Asks for the page whose sequence number equals PageCount, for example 40 for a 40-page
        /// index, so the index must already be loaded.
        /// </summary>
        public static AlphaPage FindAlphaPageLastPage(AlphaIndex alphaIndex)
        {
            AlphaPage desiredPage = null;

            if (null != alphaIndex)
            {
                desiredPage = Main.Instance().AlphaIndexService.GetBySequenceNumber(alphaIndex, alphaIndex.PageCount);
            }

            return desiredPage;
        }

        /// <summary>
        /// Never returns null: a missing page or missing image bytes give an empty stream.
        /// </summary>
        public static MemoryStream GetImage(AlphaPage desiredPage)
        {
            MemoryStream stream = new MemoryStream();

            if (null != desiredPage)
            {
                byte[] bytes = Main.Instance().AlphaIndexService.GetImageAsPNG(desiredPage);

                if (null != bytes)
                {
                    stream = new MemoryStream(bytes);
                }
            }

            return stream;
        }

        [Display(Name = "Criteria")]
        public string selectedCriteria { get; set; }

        [Display(Name = "Navigate By")]
        public int selectedPageNavigateBy { get; set; }

        public int pageCurrent { get; set; }

        public int pageDesired { get; set; }

        public string pageCurrentXofYDesc { get; set; }

        public string imageUrl { get; set; }
    }
}
