/*
 * Declares the search contract on top of SearchService: result and name searches from a
 * SearchFilter, torren searches, filling in a result's detail or linked documents, and resolving a
 * clerk file number or parcel id to a long document id.
 */
using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.SearchManagementService
{
    public interface ISearchService : SearchService
    {
        List<SearchResult> GetSearchResults(SearchFilter filter);

        List<DocumentName> GetMatchingNames(SearchFilter filter);

        List<TorrenSearchResult> GetTorrenResults(TorrenSearchFilter filter);

        void SetExcludedDocTypesOnFilter(SearchFilter filter);

        void LoadDocumentDetail(SearchResult searchResult);

        void LoadDocumentDetailForOrderHistory(SearchResult searchResult);

        List<Document> LoadDocLinks(SearchResult searchResult);

        List<Document> GetSearchDocumentsForOrderHistory(List<long> documentIds);

        long GetDocumentIdFromClerkFileNumber(string clerkFileNumber);

        long GetDocumentIdFromParcelId(string parcelId);
    }
}
