/*
 * Builds the list of cart button states a page shows for a web user, and adds or removes the
 * clicked document in that user's server-side cart. SetGetItemInCartWebUser sends a click either
 * to LoadCartAndPastHistory or, for the loading flag value, straight to the prior-purchase cache.
 * LoadCartAndPastHistory first loads the document and removes hidden pages from the requested
 * range. It then reads the cart through LoadItemsSummaryOfAlreadyInCart and either removes a
 * matching entry or runs the static checks (verified, restricted type, redaction) before adding.
 * Prior-purchase buttons whose ids are not already listed are appended last. Cart state lives
 * behind Main.Instance(), not in this class.
 */
using ExpressMath;
using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace LandmarkWeb.Models.ECommerce
{
    public class CartModel : BasicReport
    {
        public CartModel() { }

        /// <summary>
        /// Id value that marks a cart-loading request rather than a real document click.
        /// LoadCartAndPastHistory looks up documents only for ids above it, and
        /// SetGetItemInCartWebUser sends this exact value to the prior-purchase cache alone.
        /// </summary>
        private const int ciSpecialCaseCartLoadingFlag = 2;
        private readonly String cSpecialCaseCartLoadingFlag = ciSpecialCaseCartLoadingFlag.ToString();

        /// <summary>
        /// A click id of 0 also refreshes the web user's last-use time. It then goes through
        /// LoadCartAndPastHistory, where 0 is not above the flag, so nothing is looked up and,
        /// because docId stays 0, prior purchases are not appended: the result is only the current
        /// cart.
        /// </summary>
        public List<cartButtonState> SetGetItemInCartWebUser(int idOfClickedButton, int idWebUser, string pageSelection, long userId, System.Web.HttpContextBase context)
        {
            if (idOfClickedButton == 0) LandmarkWeb.Content.WebUserSessionLimits.WebUserUpdateLastUse(idWebUser);

            String documentIdSelected = idOfClickedButton.ToString();
            if (idOfClickedButton != ciSpecialCaseCartLoadingFlag)
            {
                List<cartButtonState> os = LoadCartAndPastHistory(documentIdSelected, idWebUser, pageSelection, userId, context);
                return os;
            }
            else
            {
                // The id passed here is "2", which GetPriorPurchases treats as a request to reload
                // the history when the cached list is empty.
                return CartModelPriorPurchasesDictonary.GetPriorPurchases(idWebUser, documentIdSelected);
            }
        }

        /// <summary>
        /// Reads the active connection's WebUsesGeorgiaTabels text. Anything bool.TryParse rejects,
        /// including null, gives false.
        /// </summary>
        public bool GetIfGeorgiaTables()
        {
            bool GATables = false;
            bool.TryParse(Main.Instance().ServiceAgentActiveConnection.WebUsesGeorgiaTabels, out GATables);

            return GATables;
        }

        /// <summary>
        /// Returns entries in a fixed order: the existing cart entries, then the clicked document's
        /// state (only when a real document was loaded), then prior purchases whose ids are not
        /// already present. documentIdSelected keeps the clicked id for button matching, while
        /// docId may be switched to another id for cart operations.
        /// </summary>
        public List<cartButtonState> LoadCartAndPastHistory(string documentIdSelected, int idWebUser, string pageSelection, long userID, System.Web.HttpContextBase context)
        {

            long docId;
            // A non-numeric id leaves docId at 0, so no document is loaded and the cart is not
            // changed.
            long.TryParse(documentIdSelected, out docId);

            Document document = null;
            CopyInfo newCopyInfoToAddToCart = null;
            string hidePageAlertMsg = null;

            // When this ends up true, hidden pages are not stripped from the selection and the
            // hidden-from-web checks further down are skipped. It becomes true through the user's
            // right or through either of the two settings below.
            bool hiddenFromWebRight = Main.Instance().RightService.DoesHavePermission(RightConstants.HiddenPageLevelCartMgmt.ToString(), userID);
            if (!hiddenFromWebRight)
            {
                if (Main.Instance().GetSettingValue.WebAllowInternalAnonymousUserToPurchaseHideFromWebDocuments && Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb"))
                {
                    hiddenFromWebRight = true;
                }

                if (Main.Instance().GetSettingValue.WebAllowAllUsersToPurchaseHideFromWebDocuments)
                {
                    hiddenFromWebRight = true;
                }
            }

            bool documentContainsHiddenPages = false;
            if (docId > ciSpecialCaseCartLoadingFlag)    // 2 is a special case of not search and retieving from the db.  It is used to iniatlly load the shopping cart on the main content page.
            {
                // With the GA tables in use, the full document is loaded only if a GA record
                // exists with a positive GADocumentId. Otherwise document stays null, and neither
                // an add nor a remove happens for this click.
                if (GetIfGeorgiaTables())
                {
                    DocumentGA docga = Main.Instance().OrderService.GetDocumentGAById(docId);
                    if (docga != null && docga.GADocumentId > 0)
                        document = new DocumentModel().GetFullDocument(docId);
                }
                else
                    document = new DocumentModel().GetFullDocument(docId);

                if (document != null)
                {
                    // From here docId is the real web document id when one is set, and that id is
                    // the one passed to ImageExist and AddDocToCart.
                    docId = document.Id;
                    if (document.RealWebDocumentId > 0)
                        docId = document.RealWebDocumentId;

                    if (!hiddenFromWebRight)
                    {
                        // An empty page selection means every normal image's sequence number, with
                        // a null sequence counted as 0.
                        List<int> pagesSelected = !String.IsNullOrEmpty(pageSelection) ? new CopyInfo { PageRange = pageSelection }.SinglePagesInPageRange() : document.NormalImages.Select(x => x.ImageSequence.GetValueOrDefault()).ToList();
                        // When the document type is hidden from web, every page counts as hidden.
                        List<int> hiddenPages = document.NormalImages.Where(x => document.DocTypeIsHiddenFromWeb || x.HideFromWeb.GetValueOrDefault()).Select(x => x.ImageSequence.GetValueOrDefault()).ToList();

                        documentContainsHiddenPages = hiddenPages.Count > 0;
                        // Worked case: selected [1,2,3,4] with hidden [3] gives finalList [1,2,4],
                        // pageSelection "1, 2, 4", and a message going from "Pages 1, 2, 3, 4" to
                        // "Pages 1, 2, 4". If every selected page is hidden, pageSelection becomes
                        // empty and no message is built. No CopyInfo is then created, and the
                        // hidden-pages check below marks the document unavailable.
                        if (hiddenPages.Count > 0 && pagesSelected.Any(x => hiddenPages.Contains(x)))
                        {
                            List<int> finalList = pagesSelected.Except(hiddenPages).ToList();

                            pageSelection = string.Join(", ", finalList);
                            if (finalList.Count > 0)
                            {
                                var updatedTense = finalList.Count > 1 ? "Pages" : "Page";
                                var originalTense = pagesSelected.Count > 1 ? "Pages" : "Page";

                                var msg = new StringBuilder();
                                msg.AppendLine("This document has hidden pages that were removed from your purchase selection.");
                                msg.AppendLine();
                                msg.AppendLine("Initial selection - " + originalTense + " " + string.Join(", ", pagesSelected));
                                msg.AppendLine();
                                msg.Append("Updated selection - " + updatedTense + " " + pageSelection);
                                hidePageAlertMsg = msg.ToString();
                            }
                        }
                    }

                    // With an empty selection no CopyInfo is built, so AddDocToCart receives null
                    // for the copy details.
                    if (!string.IsNullOrWhiteSpace(pageSelection))
                    {
                        // One uncertified copy of exactly the listed pages.
                        newCopyInfoToAddToCart = new CopyInfo
                        {
                            PageRange = pageSelection,
                            UsePageRange = true,
                            UseAllPages = false, // setting this to false, will use the page range properties instead.
                            NumberofCopies = 1,
                            CertifiedCopies = 1,
                            CertifyCopies = false,
                            UsePlatPrinter = false,
                            NumberofDocumentPages = document.PageCount.GetValueOrDefault()
                        };
                    }

                }
            }

            List<cartButtonState> orderSummary = new List<cartButtonState>();
            // Adds one "In Cart" entry per cart document, in the same order as
            // existingOrderForUser.Documents. The loop below depends on that order to pair each
            // entry with its document by index.
            Order existingOrderForUser = LoadItemsSummaryOfAlreadyInCart(orderSummary, idWebUser);

            cartButtonState documentSelectedByUser = null;
            // Null when there is no page range, and then any cart entry for the document counts as
            // a match.
            HashSet<int> pagesSelectedByUserForDoc = newCopyInfoToAddToCart != null ? new HashSet<int>(newCopyInfoToAddToCart.SinglePagesInPageRange()) : null;
            int itemIndex = -1;
            Document documentToRemove = null;
            foreach (var item in orderSummary)
            {
                itemIndex++;
                // Without GA tables the clicked id must equal the entry's buttonId. With them, it
                // must appear among the entry's comma-separated GA ids.
                if ((!GetIfGeorgiaTables() && documentIdSelected == item.buttonId)
                    || (GetIfGeorgiaTables() && !String.IsNullOrWhiteSpace(item.gaButtonId) && item.gaButtonId.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Contains(documentIdSelected)))
                {
                    // With a page range, an entry matches only if its stored page set equals the
                    // selection exactly. The loop keeps going, so the last equal entry wins. For
                    // example, if document 10 is in the cart as {1,2} and as {3}, a click with "3"
                    // picks the second. Without a range, the first entry for the document is taken
                    // at once.
                    if (pagesSelectedByUserForDoc?.Count > 0)
                    {
                        var itemToCompare = existingOrderForUser.Documents.ElementAtOrDefault(itemIndex);
                        if (!String.IsNullOrWhiteSpace(itemToCompare?.CopyInfo))
                        {
                            var copyInfoToCompare = itemToCompare.GetCopyInfo();
                            HashSet<int> tempPages = new HashSet<int>(copyInfoToCompare.SinglePagesInPageRange());
                            if (pagesSelectedByUserForDoc.SetEquals(tempPages))
                            {
                                documentSelectedByUser = item;
                                documentToRemove = itemToCompare;
                            }
                        }
                    }
                    else
                    {
                        documentSelectedByUser = item;
                        break;
                    }
                }
            }

            // Only a real document click whose document was loaded changes the cart or adds a
            // state for the click.
            if (docId > ciSpecialCaseCartLoadingFlag && document != null)
            {
                cartButtonState documentSelectedState = new cartButtonState { buttonId = documentIdSelected };

                if (documentSelectedByUser != null) // ie remove from cart
                {
                    // A matched page selection is removed itself, not the first entry of the same document.
                    if (documentToRemove != null)
                    {
                        // Deletes that exact cart document, then posts the updated order's receipt
                        // entity, retrying as needed.
                        existingOrderForUser.DeleteDocument(documentToRemove);
                        Main.PostandRetryAsNeeded(Main.Instance().GetReceiptEntity(existingOrderForUser));
                    }
                    else
                        Main.Instance().RemoveDocFromCart(existingOrderForUser, System.Convert.ToInt64(documentSelectedByUser.buttonId));
                    // Remove from cart
                    documentSelectedState.buttonId = documentSelectedByUser.buttonId;
                    // The GA ids are carried over so the page can update every button tied to the
                    // removed entry.
                    documentSelectedState.gaButtonId = documentSelectedByUser.gaButtonId;
                    documentSelectedState.buttonText = "Removed";
                    documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eRemoved;
                }
                else
                {
                    // try to add to the cart if it passes the tests;
                    string restriction = BookTypesDateRestrictionsHash.RestrictedMessage(document);
                    // The checks run in order. The first one that fails marks the document
                    // unavailable, and it is not added. A non-empty restriction message counts as
                    // a failure.
                    if (restriction != string.Empty)
                    {
                        documentSelectedState.buttonText = "Contact " + Main.Instance().GetSettingValue.CustomerType;
                        documentSelectedState.alertMsg = restriction;
                        documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eUnavailble;
                    }
                    else if (!(Main.Instance().GetSettingValue.WebAllowInternalAnonymousUserToPurchaseHideFromWebDocuments && Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb"))
                        && Main.Instance().DocumentHideFromWeb(document) && !hiddenFromWebRight)  // This test currently needs the document loaded to confirm. 
                    {
                        // Reached only when hiding applies and the internal anonymous setting is
                        // not active for the InternalWeb location.
                        documentSelectedState.alertMsg = "This document type does not have any images available for web purchase.";
                        documentSelectedState.buttonText = Main.Instance().GetSettingValue.WebCartRestrictedDocumentMsg;
                        documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eUnavailble;
                    }
                    else if (!Main.Instance().OrderService.ImageExist(docId))
                    {
                        // Uses the resolved docId, not the clicked id.
                        documentSelectedState.buttonText = Main.Instance().GetSettingValue.WebCartDocumentDoesNotExistMsg;
                        documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eUnavailble;
                    }
                    else if (ApplyVerifiedDocumentRules(document))
                    {
                        // A true result from ApplyVerifiedDocumentRules means the document is
                        // unverified and blocked.
                        documentSelectedState.buttonText = Main.Instance().GetSettingValue.WebCartUnverifiedDocumentMsg;
                        documentSelectedState.alertMsg = "This document may not be purchased until it is verified";
                        documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eUnavailble;
                    }
                    else if (!hiddenFromWebRight && documentContainsHiddenPages && (newCopyInfoToAddToCart?.SinglePagesInPageRange()?.Count).GetValueOrDefault() == 0)
                    {
                        // Reached when the document has hidden pages and none of the selected
                        // pages remain after stripping.
                        documentSelectedState.buttonText = Main.Instance().GetSettingValue.WebCartRestrictedDocumentMsg;
                        documentSelectedState.alertMsg = "This document does not have any images available for web purchase.";
                        documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eUnavailble;
                    }
                    else if (HasRestrictedDocTypes(document))
                    {
                        documentSelectedState.buttonText = Main.Instance().GetSettingValue.WebCartRestrictedDocumentMsg;
                        documentSelectedState.alertMsg = "This document type is restricted from web purchase.";
                        documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eUnavailble;
                    }
                    else if ((Main.Instance().ShowTrieDataShoppingCart && Main.Instance().GetSettingValue.TrieDataOnTheWebPreventPurchaseofUnRedactedDocs && RequiresRedaction(document)))
                    {
                        documentSelectedState.buttonText = Main.Instance().GetSettingValue.WebCartUnredactedDocumentMsg;
                        documentSelectedState.alertMsg = "This document may not be purchased until it is redacted.";
                        documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eUnavailble;
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(hidePageAlertMsg)) documentSelectedState.alertMsg = hidePageAlertMsg;
                        // When the added document carries a SearchDocumentId, the button id
                        // becomes that id.
                        Document doc = Main.Instance().AddDocToCart(existingOrderForUser, docId, newCopyInfoToAddToCart, null, context);
                        if (doc != null && doc.SearchDocumentId != null)
                            documentSelectedState.buttonId = doc.SearchDocumentId.Value.ToString();

                        documentSelectedState.buttonText = "In Cart";
                        // The count does not yet include this state. For example, with a maximum
                        // of 10 and 10 entries already in the cart, no suffix is added; it appears
                        // once the cart already held 11 or more.
                        if (orderSummary.Count > Main.Instance().GetSettingValue.WebCartMaxCount)
                            documentSelectedState.buttonText = documentSelectedState.buttonText + " - (" + Main.Instance().GetSettingValue.WebCartMaxCountMsg + ")";

                        documentSelectedState.gaButtonId = documentIdSelected;
                        documentSelectedState.eDocumentCartStatus = eDocumentCartStatusEnum.eDocInCart;
                    }

                    // Labels longer than 25 characters set inflateButton so the button can widen.
                    if (documentSelectedState.buttonText.Length > 25)
                        documentSelectedState.inflateButton = true;
                }

                orderSummary.Add(documentSelectedState);
            }

            // Called even when the list is not appended below, because the call may start a
            // background history load for a user with no cache yet.
            List<cartButtonState> partialListWebHistory = CartModelPriorPurchasesDictonary.GetPriorPurchases(idWebUser, documentIdSelected);

            // For docId 0, which covers unparseable ids and id 0, prior purchases are left out.
            if (docId > 0)
            {
                foreach (cartButtonState csButton in partialListWebHistory)
                {
                    // Matching is by buttonId, so cart and clicked entries take precedence over
                    // prior-purchase entries with the same id.
                    bool duplicateEntry = false;
                    foreach (cartButtonState osButton in orderSummary)
                    {
                        if (csButton.buttonId == osButton.buttonId)
                        {
                            duplicateEntry = true;
                            break;
                        }
                    }

                    if (!duplicateEntry)
                        orderSummary.Add(csButton);
                }
            }

            return orderSummary;
        }

        /// <summary>
        /// Returns true when the document must be blocked as unverified. It never blocks when
        /// Main.Instance().WebUsesGeorgiaTabels starts with "t" in any letter case. Otherwise it
        /// blocks only if the setting forbids unverified purchases and the document has not been
        /// verified.
        /// </summary>
        public static bool ApplyVerifiedDocumentRules(Document doc)
        {
            bool verifiedDocRule = false;
            if ((Main.Instance().WebUsesGeorgiaTabels != null) && (Main.Instance().WebUsesGeorgiaTabels.ToLower().StartsWith("t")))
                verifiedDocRule = false;
            else if (!Main.Instance().GetSettingValue.WebAllowPurchaseOfUnverifiedDocuments && !BookTypesDateRestrictionsHash.DocumentHasBeenVerified(doc))
                verifiedDocRule = true;

            return verifiedDocRule;
        }

        /// <summary>
        /// Looks for ",code," in the setting after lowercasing, trimming and removing spaces. For
        /// example, ",DEED, LIEN," becomes ",deed,lien," and the code "Lien" matches. A code at the
        /// start or end of the list with no comma around it does not match.
        /// </summary>
        public static bool HasRestrictedDocTypes(Document doc)
        {
            String docType = "";
            // An unknown type, or one with id 0, leaves docType empty, and the result is false.
            Landmark.Domain.MainModule.Entities.DocumentType dt = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == doc.DocumentTypeId);
            if (dt != null && dt.Id > 0)
                docType = dt.Code.NullSafeTrimToLower();

            if (!docType.IsEmpty())
            {
                if (Main.Instance().GetSettingValue.WebPurchaseRestrictedDocTypes.NullSafeTrimToLower().Replace(" ", "").Contains("," + docType + ","))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// An already redacted document never needs redaction. Otherwise the result is true only
        /// when the document's type is found with a positive id and its Redaction flag is set; a
        /// null flag counts as false.
        /// </summary>
        public static bool RequiresRedaction(Document doc)
        {
            if (doc.IsRedacted)
                return false;

            // Is our web configuration set up to look at this document type?
            Landmark.Domain.MainModule.Entities.DocumentType docType = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == doc.DocumentTypeId);
            if (docType != null && docType.Id > 0)
            {
                if (docType.Redaction.GetValueOrDefault())
                    return true;
            }

            return false;
        }


        // Parse the servers cart for built the data for for the User Interface (ie Cart Buttons)
        public Order LoadItemsSummaryOfAlreadyInCart(List<cartButtonState> orderSummary, int WebUserId)
        {
            Order orderReturningCustomerStoredOnServer = null;
            // Web user 0 has no server cart, so null is returned and orderSummary is left
            // unchanged.
            if (WebUserId == 0)
            {
                return null;
            }
            else
            {
                try
                {
                    orderReturningCustomerStoredOnServer = Main.Instance().OrderService.GetWebUserCartOrder(WebUserId);
                    if (orderReturningCustomerStoredOnServer != null)
                    {
                        foreach (var doc in orderReturningCustomerStoredOnServer.Documents)
                        {
                            // gaButtonId joins the Ids of the order's GA records whose
                            // GADocumentId equals this document's SearchDocumentId, with nulls
                            // compared as 0. For example, GA Ids 7 and 9 both pointing at 40 give
                            // "7,9". The result is empty when none match and null when the order
                            // has no GA records.
                            orderSummary.Add(new cartButtonState { buttonId = doc.SearchDocumentId.ToString(),
                                                                   gaButtonId = orderReturningCustomerStoredOnServer.DocumentGAs != null && orderReturningCustomerStoredOnServer.DocumentGAs.Count > 0 ? String.Join(",", orderReturningCustomerStoredOnServer.DocumentGAs.Where(x=> x.GADocumentId.GetValueOrDefault() == doc.SearchDocumentId.GetValueOrDefault()).Select(x => x.Id).ToArray()) : null,
                                                                   buttonText = "In Cart",
                                                                   eDocumentCartStatus = eDocumentCartStatusEnum.eDocInCart });
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors are logged and swallowed. orderSummary may be partly filled, and the
                    // order is still returned if it was fetched before the failure.
                    TraceLogging.LogInfo("ERROR: LoadItemsSummaryOfAlreadyInCart() " + exc.Message.ToString());
                }
            }

            return orderReturningCustomerStoredOnServer;
        }

    }
}
