/*
 * Declares a single call that returns the book types as a list.
 */
using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.BookTypeManagement
{
    public interface IBookTypeManagementService
    {
        List<BookType> BookTypeList();
    }
}
