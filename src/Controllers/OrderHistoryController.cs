/*
 * Serves the signed-in web user's order history as per-document rows in the OrderHistory partial
 * view. The GET action shows a single order or a default recent window, and the POST action turns
 * the pressed button into a day count or explicit date range. Both actions cap the search with
 * GetDaysToQueryLimit, then call LoadView. LoadView resets the model's rows and picks a source in
 * LoadModel: a specific order, posted orders in a date range, or the cart order. LoadModelDetails
 * then builds one DocumentDetails per document, joining receipts, search documents and copy
 * settings.
 */
#pragma warning disable CA1416

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using Landmark.ServiceAgents;
using System.Linq.Expressions;

namespace LandmarkWeb.Controllers
{
	public class OrderHistoryController : _FenrizaBaseController
	{
		/// <summary>
		/// Returns the logon result unless the user is a valid active web user and the
		/// application-level AllowAnonymousShoppingCart entry is set.
		/// </summary>
		[HttpGet]
		public ActionResult Index( long? Id, string limitToSpecificOrder )
		{
			if ( !CheckForValidActiveWebUser() || HttpContext.Application[ "AllowAnonymousShoppingCart" ] == null )
			{
				return GoLogon();
			}

			Initialize( ".blue" );
			ViewBag.DaysSearch = 0;
			ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
			ViewBag.ECommerce = SetECommerce();

			string firstName = ( Session[ "userName" ] == null ) ? string.Empty : Session[ "userName" ].ToString();
			OrderReportModel model = new OrderReportModel( webUser, Main.Instance().GetSettingValue.GetUsingDeliveryQueues() );

			if ( limitToSpecificOrder != null )
			{
				// Apostrophes are removed before the value is checked, so an input of only
				// apostrophes falls through to the default date window.
				limitToSpecificOrder = limitToSpecificOrder.Replace( "'", string.Empty );
			}
			if ( !string.IsNullOrWhiteSpace( limitToSpecificOrder ) )
			{
				model.limitToSpecificOrder = limitToSpecificOrder;
				LoadView( model, false, Convert.ToInt32( model.limitToSpecificOrder ), 0 );
			}
			else
			{
				// The default window is five days, lowered to the account limit when that is
				// smaller; for example, a limit of 3 searches 3 days.
				int daysToSearch = 5;
				int daysToQueryLimit = GetDaysToQueryLimit( model );
				if ( daysToSearch > daysToQueryLimit )
				{
					daysToSearch = daysToQueryLimit;
				}
				LoadView( model, true, 0, daysToSearch );
				ViewBag.DaysSearch = daysToSearch;
			}

			int maxDaysUserAllowedToSearch = GetDaysToQueryLimit( model );

			// Both branches render the same partial view, with the model's rows filled by
			// LoadView.
			return PartialView( "~/Views/Account/OrderHistory.cshtml", model );
		}

		[HttpPost]
		public ActionResult Index( OrderReportModel OrderReportModel )
		{
			if ( !CheckForValidActiveWebUser() )
			{
				return GoLogon();
			}

			// The command is the first request key starting with "button", minus that prefix; for
			// example, "buttonSubmitLast7Days" gives "SubmitLast7Days". First throws
			// InvalidOperationException when no such key was posted.
			string command = Request.Params.AllKeys.Where( p => p.StartsWith( "button" ) ).Select( p => p.Substring( "button".Length ) ).First();

			int daysSearch = 0;

			int daysToQueryLimit = GetDaysToQueryLimit( OrderReportModel );

			if ( string.Equals( command, "SubmitForSpecificOrder", StringComparison.CurrentCultureIgnoreCase ) )
			{
				LoadView( OrderReportModel, true, Convert.ToInt32( OrderReportModel.limitToSpecificOrder ), 0 );
			}
			else
			{
				if ( string.Equals( command, "SubmitLast2Days", StringComparison.CurrentCultureIgnoreCase ) )
					daysSearch = 2;
				else if ( string.Equals( command, "SubmitLast7Days", StringComparison.CurrentCultureIgnoreCase ) )
					daysSearch = 7;
				else if ( string.Equals( command, "SubmitLast14Days", StringComparison.CurrentCultureIgnoreCase ) )
					daysSearch = 14;
				else if ( string.Equals( command, "SubmitLastYear", StringComparison.CurrentCultureIgnoreCase ) )
					daysSearch = 365;

				////sync date range up with days to search
				if ( daysSearch == 0 )
				{
					// With no preset button, the day count comes from the posted dates, counting
					// both ends; dateFrom at midnight of day 1 and dateTo at midnight of day 10
					// give 9 + 1 = 10.
					daysSearch = Convert.ToInt32( ( OrderReportModel.dateTo - OrderReportModel.dateFrom ).TotalDays ) + 1;
				}
				else
				{
					DateTime from = OrderReportModel.dateFrom;
					if ( daysSearch > 0 )
					{
						// A preset counts back whole days from today's midnight and runs to the
						// current time; for example, SubmitLast7Days starts seven days before
						// today.
						from = DateTime.Now.AddDays( -daysSearch ).Date;
					}
					DateTime to = DateTime.Now;

					OrderReportModel.dateTo = to;
					OrderReportModel.dateFrom = from;
				}

				// The day count is capped to the account's allowed history, and the start date
				// passed to the query is narrowed to match, counting back from today.
				if ( daysSearch > daysToQueryLimit )
				{
					daysSearch = daysToQueryLimit;
				}
				// For example, with a limit of 30, the earliest allowed start is today minus 29
				// days, so the window holds 30 calendar days including today.
				if ( OrderReportModel.dateFrom < DateTime.Now.Date.AddDays( 1 - daysToQueryLimit ) )
					OrderReportModel.dateFrom = DateTime.Now.Date.AddDays( 1 - daysToQueryLimit );

				LoadView( OrderReportModel, true, 0, daysSearch );
			}

			ViewBag.DaysSearch = daysSearch;
			ReportErrors( OrderReportModel );

			return PartialView( "~/Views/Account/OrderHistory.cshtml", OrderReportModel );
		}

		/// <summary>
		/// Loads the account family, then asks the model for the maximum searchable days and its
		/// message. The message replaces any earlier information messages, so the GET action's two
		/// calls leave just one message.
		/// </summary>
		private int GetDaysToQueryLimit( OrderReportModel OrderReportModel )
		{
			OrderReportModel.LoadAccountFamilyIds( webUser );

			string retMsg;
			int maxDaysUserAllowedToSearch = OrderReportModel.PurchaseHistoryExpiresDateMessage( out retMsg );
			ViewBag.MaxDaysUserAllowedToSearch = maxDaysUserAllowedToSearch;

			OrderReportModel.InformationMessages.Clear();
			OrderReportModel.InformationMessages.Add( retMsg );

			return maxDaysUserAllowedToSearch;
		}

		/// <summary>
		/// Clears earlier rows and reloads the account family before filling the model, so each
		/// call leaves only the rows for this query.
		/// </summary>
		private void LoadView( OrderReportModel OrderReportModel, bool complatedOrdersOnly, int specificOrderOnly, int daysToSearch )
		{
			OrderReportModel.OrderDetailsLine.Clear();

			OrderReportModel.LoadAccountFamilyIds( webUser );

			LoadModel( OrderReportModel, complatedOrdersOnly, specificOrderOnly, daysToSearch );

			ViewBag.OrdersHeader = OrderHistoryDetails.LoadTableHeaderColumnText();
		}

		/// <summary>
		/// A specific order id above zero takes precedence over the completedOrdersOnly flag; only
		/// when both are unset is the user's cart order used.
		/// </summary>
		private void LoadModel( OrderReportModel model, bool completedOrdersOnly, int specificOrderOnly, int daysToSearch )
		{
			List<Order> userOrders = null;

			if ( specificOrderOnly > 0 )
			{
				userOrders = GetSpecificOrder( model, specificOrderOnly );
			}
			else if ( completedOrdersOnly )
			{
				userOrders = GetCompletedOrdersForDateRange( model.dateFrom, model.dateTo, daysToSearch );
			}
			else
			{
				userOrders = GetOrderInCart( model );
			}

			LoadModelDetails( model, userOrders );
		}

		/// <summary>
		/// Returns with no rows when the order list is null or empty. Rows are emitted only for
		/// documents of orders whose WebUserId is in the user's master/sub-account family.
		/// </summary>
		private void LoadModelDetails( OrderReportModel model, List<Order> orders )
		{
			if ( model != null )
			{
				if ( orders == null || orders.Count == 0 )
				{
					return;
				}

				if ( SearchFilter.SearchGeorgiaTables && Main.Instance().GetDefaultLocation.ToLower().StartsWith( "internal" ) )
				{
					System.Diagnostics.Debug.Assert( false, "GetSearchResults(SearchFilter searchFilter) should not have allowed SearchFilter.SearchGerogiaTables to be set to true" );
					SearchFilter.SearchGeorgiaTables = false;
				}

				var orderDocuments = orders.Where( x => x.WebUserId != null && model.IsUserInMasterSubAccountFamily( ( int ) x.WebUserId.Value ) ).SelectMany( x => x.Documents.Select( y => new { OrderId = y.OrderId, DocumentId = y.Id, SearchDocumentId = y.SearchDocumentId.Value } ) ).ToList();

				// Maps every order id to its receipt's cashier date, or null when the order has no
				// receipt.
				var receipts = orders.Select( x => new { x.Id, Receipt = Main.Instance().OrderService.GetReceiptForOrder( x.Id, false ) } ).ToDictionary( x => x.Id, x => x.Receipt == null ? ( DateTime? ) null : x.Receipt.CashierDate );

				var orderSearchDocIds = orders.SelectMany( x => x.Documents.Select( y => y.SearchDocumentId.Value ) ).ToList();
				// Search documents are fetched in one service call and keyed by id. A document
				// whose search id is missing from the result makes the later indexer lookup throw
				// KeyNotFoundException.
				var online_Net_SCM_Documents_Dictionary = Main.Instance().SearchService.GetSearchDocumentsForOrderHistory( orderSearchDocIds ).ToDictionary( x => x.Id );

				var ordersDocsDictionary = orders.SelectMany( x => x.Documents ).ToDictionary( x => x.Id );

				for ( int i = 0; i < orderDocuments.Count; i++ )
				{
					var item = orderDocuments[ i ];

					var receiptThing = receipts[ item.OrderId ];
					// In this format the "/" is the culture's date separator, so output follows
					// the current culture.
					var receiptDate = receiptThing.HasValue ? receiptThing.Value.ToString( "yyyy/MM/dd" ) : string.Empty;
					var doc = ordersDocsDictionary[ item.DocumentId ];
					var online_Net_SCM_Document = online_Net_SCM_Documents_Dictionary[ item.SearchDocumentId ];

					DocumentDetails details = new DocumentDetails();
					details.CashierDate = receiptDate;
					details.OrderId = item.OrderId.ToString().NullSafeTrim();
					details.DocumentId = item.DocumentId.ToString().NullSafeTrim();
					details.SearchDocumentId = item.SearchDocumentId.ToString().NullSafeTrim();
					details.pages = doc.PageCount.GetValueOrDefault();

					CopyInfo cInfo = string.IsNullOrWhiteSpace( doc.CopyInfo ) ? null : doc.GetCopyInfo();
					if ( cInfo != null )
					{
						// The page count is assigned before SinglePagesCount and
						// TotalCopiesPageCount are read below.
						cInfo.NumberofDocumentPages = doc.PageCount.GetValueOrDefault();

						if ( !string.IsNullOrWhiteSpace( cInfo.PageRange ) )
						{
							details.PageSelection = cInfo.PageRange;
							details.PageSelectionCount = cInfo.SinglePagesCount();
						}

						// When CopyInfo is blank or GetCopyInfo returns null, the defaults in the
						// else branch are used instead.
						if ( cInfo.CertifyCopies ) details.CertifiedCopies = cInfo.CertifiedCopies;
						else details.CertifiedCopies = 0;
						// For example, five copies with CertifyCopies set and two certified yields
						// 2 certified and 3 uncertified; zero copies means one uncertified copy.
						if ( cInfo.NumberofCopies == 0 )
							details.UncertifiedCopies = 1;

						else
						{
							if ( cInfo.CertifyCopies ) details.UncertifiedCopies = cInfo.NumberofCopies - cInfo.CertifiedCopies;
							else details.UncertifiedCopies = cInfo.NumberofCopies;
						}
						details.TotalCopiesPageCount = cInfo.TotalCopiesPageCount;
					}
					else
					{
						// Without copy settings the whole document is taken as one uncertified
						// copy, so the selection count and the total copies page count both equal
						// the page count.
						details.PageSelection = "ALL";
						details.PageSelectionCount = details.pages;
						details.UncertifiedCopies = 1;
						details.TotalCopiesPageCount = details.pages;
					}
					var allDocumentsForOrder = new List<Landmark.Domain.MainModule.Entities.Document>();

					// The list passed to GetFeesPerDoc holds every fetched search document across
					// all loaded orders, not only those of the current document's order.
					foreach ( var documentSearchDocumentVeryOld in online_Net_SCM_Documents_Dictionary.Values )
					{
						allDocumentsForOrder.Add( documentSearchDocumentVeryOld );
					}

					model.GetFeesPerDoc( details, doc, false, allDocumentsForOrder );

					details.doctype = online_Net_SCM_Document.BookType == null ? string.Empty : online_Net_SCM_Document.BookType;
					details.description = online_Net_SCM_Document.DocumentType.Description;
					details.ClerkFileNumber = online_Net_SCM_Document.ClerkFileNumber == null ? string.Empty : online_Net_SCM_Document.ClerkFileNumber;
					details.Book = online_Net_SCM_Document.BookNumber == null ? string.Empty : online_Net_SCM_Document.BookNumber;
					details.Page = online_Net_SCM_Document.PageNumber == null ? string.Empty : online_Net_SCM_Document.PageNumber;

					// Flags whether the document's order is waiting in the electronic or paper
					// certification queue.
					details.InQueueWaitingToBeCertified = model.IsOrderInElectronicOrPaperRequestQueue( doc.Order );

					model.OrderDetailsLine.Add( details );
				}
			}
		}

		/// <summary>
		/// Returns a one-element list holding whatever the service gives as the user's cart order.
		/// </summary>
		private List<Order> GetOrderInCart( OrderReportModel model )
		{
			List<Order> orders = new List<Order>();

			Order cartOrder = Main.Instance().OrderService.GetWebUserCartOrder( model.userId );
			orders.Add( cartOrder );

			return orders;
		}

		/// <summary>
		/// Yields an empty list, and so no rows, unless the order exists, is posted, and the
		/// model's ShowThisOrder accepts it.
		/// </summary>
		private List<Order> GetSpecificOrder( OrderReportModel model, int specificOrderOnly )
		{
			List<Order> orders = new List<Order>();
			Order order = Main.Instance().OrderService.GetWebUserOrderById( specificOrderOnly );

			if ( order != null && order.IsPosted() )
			{
				if ( model.ShowThisOrder( order ) )
				{
					orders.Add( order );
				}
			}
			return orders;
		}

		private List<Order> GetCompletedOrdersForDateRange( DateTime startDate, DateTime endDate, int daysToSearch )
		{
			// For start day D and end day E, the query runs from one second before midnight of D
			// to 23:59:59 of E, so the whole end day is covered.
			var temp_startDate = startDate.Date.AddSeconds( -1 );
			var temp_endDate = endDate.Date.AddDays( 1 ).AddSeconds( -1 );

			List<Order> orders = Main.Instance().OrderService.GetWebUserOrders( webUser.Id, temp_startDate, temp_endDate );

			var posted = new List<Order>();
			foreach ( var order in orders.Where( m => m.IsPosted() ) )
			{
				posted.Add( order );
			}

			return posted;

		}

		/// <summary>
		/// Copies each range error from the model's name/value collection into ModelState by key,
		/// and reports whether there were any.
		/// </summary>
		private bool ReportErrors( OrderReportModel model )
		{
			bool any = false;
			for ( int i = 0; i < model.nvRangeErrors.Count; i++ )
			{
				any = true;
				ModelState.AddModelError( model.nvRangeErrors.GetKey( i ), model.nvRangeErrors.Get( i ) );
			}
			return any;
		}
	}
}
