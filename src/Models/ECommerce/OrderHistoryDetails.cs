/*
 * Supplies the data and helpers behind the web cart and order history pages. DocumentDetails
 * carries one document's identifiers and fees, mostly as display strings. OrderHistoryDetails and
 * CartCheckOutModel extend it and build their table header lists from site settings, so a view's
 * columns must follow the same setting-driven order. CartCheckOutModel also reads the user's cart
 * order through Main.Instance() services, decides escrow payment against the agent's balance,
 * removes documents and fees, and looks up active fees and payment types in the MvcApplication
 * lists without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.ECommerce
{
    public class DocumentDetails
	{
		/// <summary>
		/// Ids and fee amounts start as the text "0", and names start empty; CashierDate,
		/// PageSelection and the copy counts other than TotalCopiesPageCount keep their type
		/// defaults.
		/// </summary>
		public DocumentDetails()
		{
			OrderId = "0";
			DocumentId = "0";
			SearchDocumentId = "0";
			doctype = string.Empty;
			pages = 0;
			documentfee = "0";
			USPSFee = "0";
			certifiedFee = "0";
			documentTotalCost = "0";
			description = string.Empty;
			ClerkFileNumber = string.Empty;
			Book = string.Empty;
			Page = string.Empty;
			InQueueWaitingToBeCertified = false;
			TotalCopiesPageCount = 0;
		}

		public string OrderId { get; set; }
		public string DocumentId { get; set; }
		public string SearchDocumentId { get; set; }		
		public string doctype { get; set; }

		public int pages
		{
			get;
			set;
		}
		public string documentfee { get; set; }
		public string USPSFee { get; set; }
		public string certifiedFee { get; set; }
		public string documentTotalCost { get; set; }
		public string description { get; set; }
		public string ClerkFileNumber { get; set; }
		public string CashierDate { get; set; }
		public string Book { get; set; }
		public string Page { get; set; }
        public bool InQueueWaitingToBeCertified { get; set; }

        public string PageSelection { get; set; }

		public int PageSelectionCount { get; set; }

		public int UncertifiedCopies { get; set; }

		public int CertifiedCopies { get; set; }

		public int TotalCopiesPageCount { get; set; }
    }

	
	public class OrderHistoryDetails : DocumentDetails
	{
		/// <summary>
		/// Columns depend on settings. For example, with page selection off, the instrument label
		/// shown, copies off, buttons shown and receipts off, the list is Order Id, Document Type,
		/// Pages, Fee, Description, label, Book #, Page #, Cashier Date, View, Download, Print: 12
		/// columns.
		/// </summary>
		public static StringCollection LoadTableHeaderColumnText()
		{
			bool showPageSelection = Main.Instance().GetSettingValue.WebCartAllowPageSelection;
			StringCollection sc = new StringCollection();
			sc.Add("Order Id");
			sc.Add("Document Type");
			if (showPageSelection)  
			{
				sc.Add("Selected Pages");
				sc.Add("Selected Page Count");
			} else
			{
				sc.Add("Pages");
			}
			sc.Add("Fee");
			sc.Add("Description");
			if (!MvcApplication.HideClerkFileNumber) sc.Add(Main.Instance().GetSettingValue.GetInstrumentNumberLabel());
			sc.Add("Book #");
			sc.Add("Page #");
			sc.Add("Cashier Date");
			if (Main.Instance().GetSettingValue.WebCartCopiesPerDocument) sc.Add("Copies");

			if (!Main.Instance().GetSettingValue.GetWebOrderHistoryHideViewAndDownloadButtons)
			{
				sc.Add("View");
				sc.Add("Download");
				sc.Add("Print");
			}
			if (Main.Instance().GetSettingValue.WebShowReceiptLink)
			{
				sc.Add("Receipt");
			}
			return sc;
		}
	}

	public class CartCheckOutModel : DocumentDetails
	{

		public enum eSendDocumentMethod
		{
			CountyDoesNotUseThisFeatureOrNotRelevantToPurchaseType = 0,
			OptionNotSelected = 1,
			Email = 2,
			USPS = 3
		}

		public enum eUncertifiedOrCertified
		{
			COUNTY_DOES_NOT_USE_THIS_OPTION = 0,
			Certified = 1,
			Uncertified = 2,
			NoOptionsSelected = 3
		};



		public decimal TotalTheCustomerShouldHaveBeenCharged { get; set; }
		public int userId { get; set; }
		public decimal totalOfFeesForOrder { get; set; }
		public decimal totalOfFeesForDocument { get; set; }
		public BasicReport basicReport { get; set; }
		public string PayEscrowButtonDisplayStyle { get; set; }

		public OrderReportModel orderReportModel { get; set; }
		public string PayECheckButtonDisplayStyle { get; set; }

		public bool ContainsPageSelections { get; set; }

		public eUncertifiedOrCertified UncertifiedOrCertified { get; set; }

		public eSendDocumentMethod SendDocumentMethod { get; set; }

		public CartCheckOutModel()
		{
		}

		/// <summary>
		/// With certification options on, the choice starts as NoOptionsSelected; with them off, it
		/// starts as COUNTY_DOES_NOT_USE_THIS_OPTION. webuser must be non-null, because Init reads
		/// its Id.
		/// </summary>
		public CartCheckOutModel(Landmark.Domain.MainModule.Entities.WebUser webuser, bool certificationOptions)
		{
			Init(webuser);
			UncertifiedOrCertified = certificationOptions ? eUncertifiedOrCertified.NoOptionsSelected : eUncertifiedOrCertified.NoOptionsSelected; 
			if (!certificationOptions)
			{
				UncertifiedOrCertified = eUncertifiedOrCertified.COUNTY_DOES_NOT_USE_THIS_OPTION;
			}
		}



		private void Init(WebUser webuser)
		{
			this.userId = Convert.ToInt32(webuser.Id);
			this.totalOfFeesForDocument = 00.0M;
			this.totalOfFeesForOrder = 00.0M;
			this.basicReport = new BasicReport();
			this.PayEscrowButtonDisplayStyle = string.Empty;
			this.orderReportModel = new OrderReportModel(webuser, Main.Instance().GetSettingValue.GetUsingDeliveryQueues());
			this.PayECheckButtonDisplayStyle = string.Empty;
			this.TotalTheCustomerShouldHaveBeenCharged = 00.00M;

		}


		/// <summary>
		/// Total Pages and the Doc Pages label appear only with WebCartShowTotalPages, and the
		/// certified and USPS fee columns appear only with delivery queues.
		/// </summary>
		public static StringCollection LoadTableHeaderColumnText()
		{
			bool showPageSelection = Main.Instance().GetSettingValue.WebCartAllowPageSelection;
			StringCollection sc = new StringCollection();
			sc.Add("Document Type");
			if (showPageSelection)
			{
				sc.Add("Selected Pages");
				sc.Add("Selected Page Count");
			}
			else
			{
				if (Main.Instance().GetSettingValue.WebCartShowTotalPages) sc.Add("Doc Pages"); else sc.Add("Pages");
			}
			if (Main.Instance().GetSettingValue.WebCartShowTotalPages)
			{
				sc.Add("Total Pages");
			}
			sc.Add("Copy Fee");
			if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
			{
				sc.Add("Certified Fee");
				// The AllowAnonymousShoppingCart application value must exist when delivery queues
				// are on, or ToString throws; only "true", in any case, hides the USPS Fee column.
				if (HttpContext.Current.Application["AllowAnonymousShoppingCart"].ToString().ToLower() != "true")
				{
					sc.Add("USPS Fee");
				}
			}
			sc.Add("Total Fee");
			sc.Add("Description");
			if (!MvcApplication.HideClerkFileNumber) sc.Add(Main.Instance().GetSettingValue.GetInstrumentNumberLabel());
			sc.Add("Book #");
			sc.Add("Page #");
			sc.Add("Remove");
			return sc;
		}


		/// <summary>
		/// Every out value is zeroed first, so each early return reports false and zeros.
		/// canPayWithEscrow reflects only the agent's CanEscrowPayment flag; comparing
		/// balanceAfterPay with minBalanceAllowed is left to the caller.
		/// </summary>
		public static void CanPayWithEscrow(int userId,
											out bool   canPayWithEscrow,
											out decimal currentBalance,
											out decimal balanceAfterPay ,
											out decimal minBalanceAllowed 
													
											)
		{
			canPayWithEscrow = false;
			currentBalance = 0.0M;
			balanceAfterPay = 0.0M;
			minBalanceAllowed = 0.0M;

			Landmark.Domain.MainModule.Entities.Order order = Main.Instance().OrderService.GetWebUserCartOrder(userId);
			if (order == null)
				return;

			Landmark.Domain.MainModule.Entities.WebUser webUser = Main<Landmark.Domain.MainModule.Entities.WebUser>.GetById(userId);
			if (webUser == null)
			{
				return;
			}

			//invoke set the users agent to order
			if ((order.AgentId ?? 0) == 0 || order.AgentId != webUser.AgentId)
			{
				// A cart with no agent, or with an agent other than the user's, gets the user's
				// agent and is saved before the balance is read.
				order.AgentId = webUser.AgentId;
				Landmark.Domain.MainModule.Entities.Order ret = Main.Instance().OrderService.SaveOrder(order);
			}
			
			if ((order.AgentId ?? 0) <= 0)
				return;

			Landmark.Domain.MainModule.Entities.ReceiptPostParams receipt = Main.Instance().GetReceiptEntity(order, true);
			Landmark.Domain.MainModule.Entities.Agent agent = Main<Landmark.Domain.MainModule.Entities.Agent>.GetById(order.AgentId??0);
			
			if (agent.CanEscrowPayment == true) { canPayWithEscrow = true;   } 
			if (canPayWithEscrow)
			{
				currentBalance = agent.EscrowBalance ?? 0.0M;
				// For example, an escrow balance of 500.00 and a receipt balance of 120.00 give
				// 380.00.
				balanceAfterPay = currentBalance - receipt.Balance();
				minBalanceAllowed = agent.MinAllowedEscrowBalance ?? 0.0M;
			}
		}

		/// <summary>
		/// Unlike CanPayWithEscrow, it assigns no agent; the cart must already have one. For
		/// example, a balance of 100, a receipt of 80 and a minimum of 25 leave 20, which is below
		/// the minimum, so the result is false; with a minimum of 20, the &gt;= test gives true.
		/// </summary>
		public static bool AgentCanPayCartWithEscrow(Landmark.Domain.MainModule.Entities.Order cart)
		{
			if (cart == null || (cart.AgentId ?? 0) <= 0) return false;
			Landmark.Domain.MainModule.Entities.ReceiptPostParams receipt = GetReceiptEntity(cart);
			Landmark.Domain.MainModule.Entities.Agent agent = Main<Landmark.Domain.MainModule.Entities.Agent>.GetById(cart.AgentId ?? 0);
			if (agent.CanEscrowPayment == true && (agent.EscrowBalance ?? 0.0M) - receipt.Balance() >= (agent.MinAllowedEscrowBalance ?? 0.0M))
				return true;
			return false;
		}


		/// <summary>
		/// Wraps the single order in a web-location receipt with no GL operation. The receipt comes
		/// from the order service and the user from the active connection; Orders is assigned
		/// before DataInGoodState is set through receipt.Order.
		/// </summary>
		public static ReceiptPostParams GetReceiptEntity(Order order)
		{
			ReceiptPostParams receipt = new ReceiptPostParams();
			receipt.Location = "Web";
			receipt.Receipt = Main.Instance().OrderService.GetReceiptForOrder(order);
			List<Landmark.Domain.MainModule.Entities.Order> orders = new List<Landmark.Domain.MainModule.Entities.Order>();
			orders.Add(order);
			receipt.Orders = orders;
			receipt.Order.DataInGoodState = true;
			receipt.LoggedInUser = Landmark.ServiceAgents.GlobalConnectionSingleton.GetInstance().ActiveConnection.UserID;
			receipt.GLOperation = ReceiptGLOperation.None;
			return receipt;
		}






		/// <summary>
		/// Blank entries are skipped. A non-numeric entry makes Convert.ToInt32 throw partway
		/// through, after the earlier documents have already been removed.
		/// </summary>
		public static Order RemoveUnwantedDocumentsFromCart(int userId, StringCollection documentsToRemove)
		{
			Landmark.Domain.MainModule.Entities.Order order = Main.Instance().OrderService.GetWebUserCartOrder(userId);

			foreach (string sDocId in documentsToRemove)
			{
				if (!string.IsNullOrWhiteSpace(sDocId))
				{
					int documentId = Convert.ToInt32(sDocId);

					Main.Instance().RemoveDocFromCart(order, documentId);

				}
			}
			return order;
		}


		/// <summary>
		/// Adds the escrow payment, then checks the cart out with that receipt. An exception from
		/// either call is rethrown, so a normal return yields true.
		/// </summary>
		public static bool PayUsingEscrow(Order order)
		{
			bool success = true;
			try
			{
				ReceiptPostParams receipt = Main.Instance().AddEscrowPayment(order, false, true);
				Main.Instance().CheckoutCart(receipt);
			}
			catch
			{
				success = false;
				throw;
			}
			return success;
		}

		public static PaymentType GetPaymentType(string paymentTypeName)
		{
			// The stored ProgramControl is trimmed and both sides are lowercased, but the argument
			// is not trimmed, so a name with a leading space finds nothing; a null name throws.
			return MvcApplication.PaymentTypes.Where(t => t.ProgramControl.NullSafeTrim().ToLower() == paymentTypeName.ToLower() && t.Active == true).FirstOrDefault();
		}

		public static Fee GetFee(string feeCode)
		{
			return MvcApplication.Fees.Where(t => t.Code.NullSafeTrimToLower() == feeCode.ToLower() && t.Active == true).FirstOrDefault();
		}

		public static Fee GetFeeByProgramControl(string programcontrol)
		{
			return MvcApplication.Fees.Where(t => t.ProgramControl.NullSafeTrimToLower() == programcontrol.ToLower() && t.Active == true).FirstOrDefault();
		}

		/// <summary>
		/// Returns 0.00 for a blank code or for a code with no active fee.
		/// </summary>
		public static decimal GetFeeTotalAmount(string feeCode)
		{
			decimal fa = 0.00M;
			if (!string.IsNullOrWhiteSpace(feeCode))
			{
				Fee myFee = GetFee(feeCode);	
				if (myFee != null)
				{
					fa = myFee.TotalAmount;
				}
			}
			return fa;
		}

		/// <summary>
		/// Nothing is added when the name matches no active fee; a given quantity is passed to
		/// AddFee as a decimal, and an omitted one as null.
		/// </summary>
		public static void AddDocumentFee(Document doc, string feeName, int? iQuantity = null)
		{
			Fee myFee = GetFee(feeName);
			if (myFee != null)
			{
				Main.Instance().AddFee(doc, feeName, iQuantity == null ? (decimal?)null : (decimal) iQuantity);
			}
		}

		/// <summary>
		/// Removes only the first DocumentFee linked to the fee, so a document holding that fee
		/// twice keeps one; returns true only when something was removed.
		/// </summary>
		public static bool RemoveDocumentFee(Document doc, string feeCode)
		{
			bool success = false;

			Fee myFee = GetFee(feeCode);
			if (myFee != null)
			{
				DocumentFee df = doc.DocumentFees.FirstOrDefault(t => t.FeeId == myFee.Id);
				if (df != null)
				{
					success = true;
					doc.DocumentFees.Remove(df);
				}
			}
			return success;
		}


		/// <summary>
		/// Same as RemoveDocumentFee, but the fee is found by its program control value instead of
		/// its code.
		/// </summary>
		public static bool RemoveDocumentFeeByProgramControl(Document doc, string programcontrol)
		{
			bool success = false;

			Fee myFee = GetFeeByProgramControl(programcontrol);
			if (myFee != null)
			{
					DocumentFee df = doc.DocumentFees.FirstOrDefault(t => t.FeeId == myFee.Id);
				if (df != null)
				{
						success = true;
						doc.DocumentFees.Remove(df);
					}
			}
			return success;
		}
	}


}
