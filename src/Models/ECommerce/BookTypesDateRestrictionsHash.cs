/*
 * Works out whether a document predates the earliest date its book type represents and, if so,
 * builds the configured "not available" message for it. It also reports whether a saved document
 * has verified status. The restriction table maps each active book type code that has an earliest
 * date to that date. It is built lazily from MvcApplication.Books, shared by every caller, and
 * rebuilt on the next call after Reset clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.ECommerce
{
    public static class BookTypesDateRestrictionsHash
    {
        /// <summary>
        /// Volatile, so a table published by LoadHashTable or cleared by Reset on one thread is
        /// seen by readers on others.
        /// </summary>
        private static volatile Dictionary<string, DateTime?> _hashtable;

        public static void Reset()
        {
            _hashtable = null;
        }

        public static string RestrictedMessage(Document doc)
        {
            string bookType;
            string restrictedMessage = string.Empty;
            //first load the restricted booktypes (only do it once).
            Dictionary<string, DateTime?> hashtable;
            while ((hashtable = _hashtable) == null) LoadHashTable();
            DateTime? recordDate;
            GetBookTypeFromDocumentId(doc, out bookType, out recordDate);

            //return a restricted message if there is one
            if (bookType != null && bookType != string.Empty && recordDate.HasValue)
            {
                DateTime? restictedMessageDate;
                // Using the local copy keeps this call on one table even if Reset nulls the field
                // meanwhile. A code not in the table leaves the date null, so that book type is
                // never restricted.
                hashtable.TryGetValue(bookType, out restictedMessageDate);
                // Strictly less-than: a record date one day before the earliest date gives a
                // message, but an equal date gives none.
                if (restictedMessageDate.HasValue && recordDate < restictedMessageDate)//this document's book type is restricted since the book's earliest date represented is later than this document's record date 
                {
                    string booktypeDesc = bookType;
                    Book b = MvcApplication.Books.Find(t => t.Code == bookType);
                    // Falls back to the raw code when the book list has no entry or the
                    // description is blank.
                    if (b != null && !string.IsNullOrWhiteSpace(b.Description)) booktypeDesc = b.Description;

                    DateTime rdate = Convert.ToDateTime(restictedMessageDate);
                    restrictedMessage = Main.Instance().GetSettingValue.GetDocumentNotAvailableMsg().Replace("[BookType]", booktypeDesc)
                        .Replace("[EarliestDateRepresented]", rdate.ToShortDateString());
                }
            }
            

            return restrictedMessage;
        }



        private static void GetBookTypeFromDocumentId(Document doc, out string bookType, out DateTime? recordDate)
        {
            if (doc != null)
            {
                bookType = doc.BookType;
                recordDate = doc.RecordDate;
            }
            else
            {
                // A null document yields an empty book type, so RestrictedMessage returns the
                // empty string.
                bookType = string.Empty;
                recordDate = null;
            }
        }

        private static void LoadHashTable()
        {
            Dictionary<string, DateTime?> hashtable = new Dictionary<string, DateTime?>();
            //get the active booktypes that have an earliest date represented
            List<Book> bookTypesRestricted = MvcApplication.Books.Where(t => t.Active && t.EarliestDateRepresented.HasValue).ToList();
            // The first entry wins for a repeated code, so Add never throws on a duplicate.
            foreach (Book e in bookTypesRestricted)  if (!hashtable.ContainsKey(e.Code))hashtable.Add(e.Code, e.EarliestDateRepresented);
            // The dictionary is filled fully before it is published, so readers never see it
            // half-built.
            _hashtable = hashtable;
        }

        public static bool DocumentHasBeenVerified(Document doc)
        {
            bool isVerified = false;
            // Unsaved documents (Id 0 or less) are never verified; " V " also matches after the
            // trim and lower-casing.
            if(doc != null && doc.Id > 0)
            {
                if(StringExtensions.NullSafeTrimToLower(doc.Status) == "v")
                {
                    isVerified = true;
                }
            }
            return isVerified;
        }
    }
}
