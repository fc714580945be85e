/*
 * Builds the quick-search choice list: a fixed "my name" entry first, then every cached document
 * group flagged for quick search, sorted by its text.
 */
using System.Collections.Generic;
using System.Linq;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models
{
    public class DocumentGroupModel
    {
        public List<DocumentGroup> LoadQuickSearchQuestions()
        {
            // Groups whose IsQuickSearch is null count as not flagged.
            var docGroups = MvcApplication.DocumentGroups.Where(x => x.IsQuickSearch.GetValueOrDefault() == true).OrderBy(x => x.QuickSearchText).ToList();

            List<DocumentGroup> quicksearches = new List<DocumentGroup>();
            // The fixed entry has empty DocumentTypeIds and a default Id, which set it apart from
            // real groups.
            quicksearches.Insert(0, new DocumentGroup()
            {
                Description = "I want to see all documents with my name on them",
                QuickSearchText = "I want to see all documents with my name on them",
                DocumentTypeIds = ""
            });

            // Copies are made so the cached groups are never changed; Description takes the
            // quick-search text.
            quicksearches.AddRange(docGroups.Select(x => new DocumentGroup { Description = x.QuickSearchText, QuickSearchText = x.QuickSearchText, Id = x.Id, DocumentTypeIds = x.DocumentTypeIds, IsQuickSearch = x.IsQuickSearch }));

            return quicksearches;
        }

         
    }


}
