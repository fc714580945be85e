/*
 * Declares the alpha index lookups: listing indexes, loading one, finding an AlphaPage by sequence
 * number, criteria, book, addition or section/township/range, and rendering a page as PNG bytes.
 * The addition names and the addition and land lookups come in pairs with the same parameters, one
 * reading AlphaPage data and one reading AlphaPageDirectory rows.
 */
using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.SearchManagementService
{
    public interface IAlphaIndexService
    {
        IEnumerable<AlphaIndex> GetIndexes();

        /// <summary>
        /// Returns nothing, so any loaded data can only show up on the AlphaIndex passed in or
        /// inside the service.
        /// </summary>
        void LoadIndex(AlphaIndex alphaIndex);

        AlphaPage GetBySequenceNumber(AlphaIndex alphaIndex, int sequenceNumber);

        AlphaPage GetByIndex(AlphaIndex alphaIndex, string criteria);

        byte[] GetImageAsPNG(AlphaPage alphaPage);

        IEnumerable<AlphaPage> GetViaFreeFormSqlStatment(string sqlStatement);

        IEnumerable<AlphaPage> GetAlphaIndexByBook(string searchType, string indexType, string book);

        IEnumerable<AlphaPage> GetAlphaPageAdditions(string searchType, string indexType, string additionName);

        IEnumerable<AlphaPage> GetAlphaPageLands(string searchType, string indexType, string section, string township, string range);

        List<string> GetAlphaIndexAdditionNames(string searchType, string indexType, string additionName);

        List<string> GetAlphaIndexAdditionNamesFromAlphaPageDirectory(string searchType, string indexType, string additionName);

        IEnumerable<AlphaPageDirectory> GetAlphaPageAdditionsFromAlphaPageDirectory(string searchType, string indexType, string additionName);

        IEnumerable<AlphaPageDirectory> GetAlphaPageLandsFromAlphaPageDirectory(string searchType, string indexType, string section, string township, string range);
    }
}
