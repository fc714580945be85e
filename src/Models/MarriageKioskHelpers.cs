/*
 * Keeps write-in text entries tagged with a session id in a list the caller owns, so several
 * sessions can share one list and each still sees only its own entries. Callers add text with
 * AddUniqueSessionIdAndValue, read a session's text back with GetWriteInListForSessionId, and drop
 * a session's entries with RemoveSessionId. All three return without acting when the list is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;

namespace LandmarkWeb.Models
{
    /// <summary>
    /// Helper class to hold misc static methods.
    /// </summary>
    public class MarriageKioskHelpers
    {

    }

    /// <summary>
    /// This class is for the various OtherWriteIn controls for the Marriage Kiosk
    /// </summary> 
    public class SessionSpecificEntries
    {
        /// <summary>
        /// Stored upper-cased when added through AddUniqueSessionIdAndValue.
        /// </summary>
        public string WriteInText;

        public string SessionId;

        // Remove all the items with the current session ID
        public static void RemoveSessionId(List<SessionSpecificEntries> typeList, string sessionId)
        {
            if (typeList == null) return;
            try
            {
                // Index loop rather than foreach because entries are removed while walking the
                // list.
                for (int cnt = 0; cnt < typeList.Count; cnt++)
                {
                    if (typeList[cnt].SessionId == sessionId)
                    {
                        typeList.Remove(typeList[cnt]);
                        // After a removal the next entry has moved into this slot, so the index
                        // steps back to test it. For example, two matching entries at 0 and 1 are
                        // both removed.
                        cnt--;
                    }
                }
            }
            catch
            {
                // Any exception stops the removal, and entries already removed stay removed.
                Debug.Assert(false, "error removing items from list");
            }



        }

        public static void AddUniqueSessionIdAndValue(List<SessionSpecificEntries> typeList, string sessionId, string WriteInText)
        {
            if (typeList == null || string.IsNullOrWhiteSpace(WriteInText)) return;
            bool foundItem = false;

            // Upper-casing before the duplicate check makes "smith" and "SMITH" count as one entry
            // for the same session.
            WriteInText = WriteInText.ToUpper();
            foreach (SessionSpecificEntries listItem in typeList)
            {
                if (listItem.SessionId == sessionId && listItem.WriteInText == WriteInText)
                {
                    foundItem = true;
                    break;
                }
            }
            if (!foundItem)
            {
                typeList.Add(new SessionSpecificEntries()
                {
                    WriteInText = WriteInText,
                    SessionId = sessionId
                });
            }
        }


        // Return only those entries that have current session ID and the consolidated data
        public static StringCollection GetWriteInListForSessionId(List<SessionSpecificEntries> typeList, string sessionId)
        {
            // A null list yields an empty collection, not null.
            StringCollection retList = new StringCollection();
            if (typeList == null) return retList;
            foreach (SessionSpecificEntries listItem in typeList)
            {
                if (listItem.SessionId == sessionId)
                {
                    retList.Add(listItem.WriteInText.ToUpper());
                }
            }
            return retList;
        }
    }



}
