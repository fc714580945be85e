using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;

namespace LandmarkWeb.Models.ECommerce
{
    /// <summary>
    /// Per-user cache of purchase history in a static dictionary shared by all requests.
    /// </summary>
    public static class CartModelPriorPurchasesDictonary
    {


        public static List<cartButtonState> GetPriorPurchases(int userId, string documentIdSelected)
        {
            bool bRepurchaseRequired = Main.Instance().GetSettingValue.GetRepurchaseRequired;
            
            // The first call registers an empty list and fills it on a background thread, so this
            // call returns the empty list. The list is replaced when loading finishes.
            if (!purchaseOrderHistoryDictonary.ContainsKey(userId))
            {
                var partialListWebHistory = new CartModelPriorPurchases(new List<cartButtonState> {});
                purchaseOrderHistoryDictonary.Add(userId, partialListWebHistory );

                Thread myThread = new Thread(delegate() { LoadActualHistory(userId, bRepurchaseRequired); });
                
                myThread.Start();
            }
            else
            {
                var partialListWebHistory = purchaseOrderHistoryDictonary[userId];
                partialListWebHistory.ExtendExpireTime();
                // A cart-load request (id "2") that still sees an empty list reloads the history
                // synchronously.
                if (documentIdSelected == "2" && partialListWebHistory.priorPurchases.Count == 0)
                {
                    LoadActualHistory(userId, bRepurchaseRequired);
                }
            }

            // Returns whichever list is cached right now, which may be the empty placeholder.
            return purchaseOrderHistoryDictonary[userId].priorPurchases;
        }

        static private Object LoadActualHistoryWorkLock = new Object(); 
        public static void LoadActualHistory(int userId, bool bRepurchaseRequired)
        {
            // The lock serialises history loads only; the dictionary itself is read and written
            // without it.
            lock (LoadActualHistoryWorkLock)
            {
                LoadActualHistoryWork(userId, bRepurchaseRequired);
            }

        }

        private static void LoadActualHistoryWork(int userId, bool bRepurchaseRequired)
        {
            // Pull from the DB with out locking the dictionary
            // Re-acquire the list in case it expired while it was locked.
            var partialListWebHistory = purchaseOrderHistoryDictonary[userId];
            // A fresh list is assigned before it is filled, so callers holding the old list keep
            // their old contents.
            partialListWebHistory.priorPurchases = new List<cartButtonState>();
            partialListWebHistory.ExtendExpireTime();

            // Only purchases from the last 90 days are loaded.
            List<long> prevDocumentSearchPurchased = Main.Instance().OrderService.GetPurchasedDocumentSearchIdForAccount(userId, DateTime.Now.AddDays(-90), DateTime.Now, 0);
            string buttonTextInPriorlPurchasedState = bRepurchaseRequired == false? "Purchased": "Repurchase";
            foreach (var smallerOrder in prevDocumentSearchPurchased) // we need to dig into the order
            { 
                partialListWebHistory.priorPurchases.Add(new cartButtonState
                {
                    buttonId = smallerOrder.ToString(),
                    buttonText = buttonTextInPriorlPurchasedState,
                    eDocumentCartStatus = eDocumentCartStatusEnum.eDocumentAlreadyPurchased
                });

            }

            // An empty list is used as the "not loaded yet" signal in GetPriorPurchases. The
            // placeholder entry keeps a loaded history from being reloaded on every cart load.
            if (partialListWebHistory.priorPurchases.Count == 0)    // never allow this list to be empty because of the null case
            {
                partialListWebHistory.priorPurchases.Add(new cartButtonState
                {
                    buttonId = "99999",  // Dummy id
                    buttonText = buttonTextInPriorlPurchasedState,
                    eDocumentCartStatus = eDocumentCartStatusEnum.eDocumentAlreadyPurchased
                });
            }
        }

        /// <summary>
        /// Removes this user's entry and also clears out every expired entry.
        /// </summary>
        public static void Remove(int userId)
        {
            List<int> keysToDelete = new List<int>();
            keysToDelete.Add(userId);
            foreach (var item in purchaseOrderHistoryDictonary)
                if (item.Value.HasExpired())
                    keysToDelete.Add(item.Key);

            // Please, don’t change the collection (by adding or removing items) inside the foreach loop. ERROR
            foreach (var key in keysToDelete)
            {
                if (purchaseOrderHistoryDictonary.ContainsKey(key))
                {
                    purchaseOrderHistoryDictonary.Remove(key);
                }
            }

        }


        /// <summary>
        /// True when the document id appears in the user's cached history. On a user's first call
        /// the history is still empty, so this returns false.
        /// </summary>
        public static bool WasPurchased(int userId, String documentId)
        {
            bool wasPurchased = false;
             
            // The problem is we need to allow the document to be re-added to the cart, if the search has changed.
            // So we are wanting to propagate one document, one idButton so purchased documents can be rebought.

            List<cartButtonState> docHistory = GetPriorPurchases(userId, documentId.ToString());
            foreach (var button in docHistory)
            {
                if (button.buttonId == documentId)
                {
                    wasPurchased = true;
                    break;
                }
            }
            return wasPurchased;
        }

        public static Dictionary<int, CartModelPriorPurchases> purchaseOrderHistoryDictonary = new Dictionary<int, CartModelPriorPurchases>();

    }

}
