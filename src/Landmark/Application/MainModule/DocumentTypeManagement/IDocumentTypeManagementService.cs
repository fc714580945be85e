/*
 * Declares document type lookups: the list of types, one type by its code, and a type's fields by
 * its id.
 */
using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.DocumentTypeManagement
{
    public interface IDocumentTypeManagementService
    {
        List<DocumentType> GetOnlyDocumentTypes();

        DocumentType GetDocumentTypeByCode(string code);

        List<DocumentTypeField> GetDocumentTypeFieldsByDocTypeId(long documentTypeId);
    }
}
