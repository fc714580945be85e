/*
 * Loads one document for display, with its detail and links, from the search service.
 * GetFullDocument and GetFullDocumentForOrderHistory differ in the detail loader they call, and
 * only the first sets RealWebDocumentId. If no detail is found, both return a new, empty Document.
 * Both end by filling the static lookup cache on Document, which is built on the first call and
 * reused after that.
 */
using Landmark.Domain.MainModule.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LandmarkWeb.Models
{
    public class DocumentModel
    {
        public Document GetFullDocument(long docId)
        {
            Document doc = new Document();  
            var searchResult = new SearchResult();
            searchResult.DocumentId = docId;
            // A setting starting with "t" in any case, such as "True", turns on the static
            // SearchFilter flag; nothing here turns it off again, so it stays on for later calls.
            if (Main.Instance().WebUsesGeorgiaTabels != null && Main.Instance().WebUsesGeorgiaTabels.ToLower().StartsWith("t"))
            {
                SearchFilter.SearchGeorgiaTables = true;
            }

            Main.Instance().SearchService.LoadDocumentDetail(searchResult);

            // With no detail found, the empty Document is returned, but lookups are still
            // preloaded.
            if (searchResult.DocumentInfo != null)
            {
                doc = searchResult.DocumentInfo;
                doc.DocIndexField.DocLinks = Main.Instance().SearchService.LoadDocLinks(searchResult);
                if (SearchFilter.SearchGeorgiaTables)
                {
                    // With the flag on, the web id comes from the Georgia record; a missing id
                    // becomes 0.
                    doc.RealWebDocumentId = searchResult.DocumentInfoGA.GADocumentId.GetValueOrDefault();
                }
                if (doc.IsChildDoc)
                {
                    // A child document takes its inner source from its parent, which is fetched by
                    // ParentDocId through the order service and converted to a DTO.
                    var parentDoc = Main.Instance().OrderService.GetDocumentById(doc.ParentDocId.Value);

                    doc.SetChildDocInnerSource(DocumentDTO.GetDTOFromDomainEntity(parentDoc));
                }
            }
            DocumentModel.PreLoadLookupCodesImportantToTheWeb();
            return doc;
        }

        /// <summary>
        /// Follows the same steps as GetFullDocument but uses the order-history detail loader and
        /// never sets RealWebDocumentId.
        /// </summary>
        public Document GetFullDocumentForOrderHistory(long docId)
        {
            Document doc = new Document();
            var searchResult = new SearchResult();
            searchResult.DocumentId = docId;
            if (Main.Instance().WebUsesGeorgiaTabels != null && Main.Instance().WebUsesGeorgiaTabels.ToLower().StartsWith("t"))
            {
                SearchFilter.SearchGeorgiaTables = true;
            }

            Main.Instance().SearchService.LoadDocumentDetailForOrderHistory(searchResult);

            if (searchResult.DocumentInfo != null)
            {
                doc = searchResult.DocumentInfo;
                doc.DocIndexField.DocLinks = Main.Instance().SearchService.LoadDocLinks(searchResult);
                if (doc.IsChildDoc)
                {
                    var parentDoc = Main.Instance().OrderService.GetDocumentById(doc.ParentDocId.Value);

                    doc.SetChildDocInnerSource(DocumentDTO.GetDTOFromDomainEntity(parentDoc));
                }
            }
            DocumentModel.PreLoadLookupCodesImportantToTheWeb();
            return doc;
        }

        /// <summary>
        /// Builds the cache once, when it is null, from active "WAC" lookups. Each key is
        /// ListName_ListValue in upper case, so "state" and "co" give "STATE_CO". On a duplicate
        /// key, the first active entry is kept.
        /// </summary>
        public static void PreLoadLookupCodesImportantToTheWeb()
        {
            if (Document._tLookupList == null)
            {
                Document._tLookupList = new Dictionary<string, LookupList>();

                IEnumerable<LookupList> WacLookupList = Main.Instance().LookupRetriever.GetLookups("WAC").Where(m => m.Active == true);

                foreach (var lookup in WacLookupList)
                {
                    string code = (lookup.ListName + "_" + lookup.ListValue).ToUpper();
                    if (!Document._tLookupList.ContainsKey(code))
                    {
                        Document._tLookupList.Add(code, lookup);
                    }
                }
            }
        }
    }
}
