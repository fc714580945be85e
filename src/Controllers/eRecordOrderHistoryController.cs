/*
 * Serves the order-history panel as a partial view that lists orders either by one order number or
 * by a date window. The GET action opens with the last seven days or with a requested order. The
 * POST action picks the window from whichever "button" key the form posted. Both actions copy the
 * session agent id into the model and then go through LoadSpecificOrder or straight to LoadView.
 * LoadView clears the model's detail list, asks the model to load orders, and puts the table
 * header in ViewBag, while ViewBag.DaysSearch records which window was used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using LandmarkWeb.Models;
using Landmark.ServiceAgents;

namespace LandmarkWeb.Controllers
{
    public class eRecordOrderHistoryController : _FenrizaBaseController
    {
        [HttpGet]
        public ActionResult Index(long? Id, string limitToSpecificOrder)
        {
            // The GET action also needs the application-level AllowAnonymousShoppingCart entry to
            // exist; when it is missing, even a valid active user is sent to logon.
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
                return GoLogon();
            else
            {
                DocumentModel.PreLoadLookupCodesImportantToTheWeb();
                Initialize(".blue");

                ViewBag.DaysSearch = 0;
                ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
                ViewBag.ECommerce = SetECommerce();

                string userInfo = (Session["userName"] == null ? string.Empty : Session["userName"].ToString());
                SubmitOrderReportModel SubmitOrderReportModel = new SubmitOrderReportModel();

                long agentId = 0;
                // As in the POST action, a missing or non-numeric "agentId" entry leaves agentId
                // at 0.
                long.TryParse(Convert.ToString(System.Web.HttpContext.Current.Session["agentId"]), out agentId);

                if (agentId > 0)
                {
                    SubmitOrderReportModel.AgentId = agentId;
                }

                if (limitToSpecificOrder != null)
                {
                    // Single quotes are removed before the blank check, so an entry of only quotes
                    // counts as blank and falls through to the seven-day default, and 12'3 is
                    // looked up as 123.
                    limitToSpecificOrder = limitToSpecificOrder.Replace("'", string.Empty);
                }

                if (!string.IsNullOrWhiteSpace(limitToSpecificOrder))
                {
                    SubmitOrderReportModel.limitToSpecificOrder = limitToSpecificOrder;
                    LoadSpecificOrder(SubmitOrderReportModel);
                }
                else
                {
                    //load order history for last 7 days by default
                    DateTime t1 = SubmitOrderReportModel.dateFrom;
                    // The start is midnight seven days back and the end is the current moment, so
                    // the window covers slightly more than seven full days.
                    t1 = (DateTime.Now.AddDays(-7)).Date;
                    DateTime t2 = DateTime.Now;

                    SubmitOrderReportModel.dateTo = t2;
                    SubmitOrderReportModel.dateFrom = t1;

                    LoadView(SubmitOrderReportModel, 0, 7);
                    ViewBag.DaysSearch = 7;
                }

                return PartialView("~/Views/SubmitOrder/SubmitOrderHistory.cshtml", SubmitOrderReportModel);
            }
        }

        [HttpPost]
        public ActionResult Index(SubmitOrderReportModel SubmitOrderReportModel)
        {
            if (!CheckForValidActiveWebUser())
                return GoLogon();

            long agentId = 0;
            long.TryParse(Convert.ToString(System.Web.HttpContext.Current.Session["agentId"]), out agentId);

            if (agentId > 0)
            {
                SubmitOrderReportModel.AgentId = agentId;
            }
            else
            {
                // With no positive agent id in session, AgentId is reset to a fresh model's
                // default, so a value posted with the form is never kept.
                SubmitOrderReportModel.AgentId = new SubmitOrderReportModel().AgentId;
            }

            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();//show the logon button
            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();//show the Fraud Alert button
            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();//show the alpha index
            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();

            // The pressed button is found by its name: the first request key that begins with
            // button, with that prefix cut off, so buttonSubmitLast14Days gives SubmitLast14Days.
            // First throws InvalidOperationException if no such key was posted.
            string ButtonPressed =
                 Request.Params.AllKeys
                 .Where(p => p.StartsWith("button"))
                 .Select(p => p.Substring("button".Length))
                 .First();

            // Any other button name, including SubmitForSpecificOrder, leaves daysToLoad at 0.
            int daysToLoad = 0;

            if (string.Equals(ButtonPressed, "SubmitLast2Days", StringComparison.CurrentCultureIgnoreCase))
            {
                daysToLoad = 2;
            }
            else if (string.Equals(ButtonPressed, "SubmitLast7Days", StringComparison.CurrentCultureIgnoreCase))
            {
                daysToLoad = 7;
            }
            else if (string.Equals(ButtonPressed, "SubmitLast14Days", StringComparison.CurrentCultureIgnoreCase))
            {
                daysToLoad = 14;
            }
            else if (string.Equals(ButtonPressed, "SubmitLastYear", StringComparison.CurrentCultureIgnoreCase))
            {
                daysToLoad = 365;
            }

            if (string.Equals(ButtonPressed, "SubmitForSpecificOrder", StringComparison.CurrentCultureIgnoreCase))
            {
                LoadSpecificOrder(SubmitOrderReportModel);
            }
            else
            {
                if (daysToLoad > 0)
                {
                    DateTime t1 = SubmitOrderReportModel.dateFrom;
                    if (daysToLoad > 0)
                    {
                        // Like the GET default, the start is midnight of the chosen day, so
                        // SubmitLast2Days reaches back two calendar days plus the part of today
                        // already passed.
                        t1 = (DateTime.Now.AddDays(-daysToLoad)).Date;
                    }
                    DateTime t2 = DateTime.Now;

                    SubmitOrderReportModel.dateTo = t2;
                    SubmitOrderReportModel.dateFrom = t1;
                    LoadView(SubmitOrderReportModel, 0, daysToLoad);
                }
                else
                {
                    // With no preset button, the posted range decides; Convert.ToInt32 rounds the
                    // fractional day count, so a range of 3 days and 18 hours gives 3.75 and
                    // searches 4 days, and an end before the start gives a negative count.
                    daysToLoad = Convert.ToInt32((SubmitOrderReportModel.dateTo - SubmitOrderReportModel.dateFrom).TotalDays);
                    LoadView(SubmitOrderReportModel, 0, daysToLoad);
                }
            }

            // On the specific-order path this stays 0.
            ViewBag.DaysSearch = daysToLoad;
            // Range errors that the model collected while loading are added to ModelState under
            // their own keys.
            ReportErrors(SubmitOrderReportModel);

            return PartialView("~/Views/SubmitOrder/SubmitOrderHistory.cshtml", SubmitOrderReportModel);
        }

        /// <summary>
        /// Loads the order whose number was entered. A blank number loads as 0; one that is not an
        /// Int32 matches no order and is reported as not found.
        /// </summary>
        private void LoadSpecificOrder(SubmitOrderReportModel submitOrderReportModel)
        {
            int specificOrder;
            if (int.TryParse(submitOrderReportModel.limitToSpecificOrder, out specificOrder) || submitOrderReportModel.limitToSpecificOrder == null)
                LoadView(submitOrderReportModel, specificOrder, 0);
            else
                ModelState.AddModelError("", string.Format("ERROR: Order Id {0} was not found.", submitOrderReportModel.limitToSpecificOrder));
        }

        private void LoadView(SubmitOrderReportModel submitOrderReportModel, int specificOrderOnly, int daysToSearch)
        {
            // Clearing first keeps details from an earlier load of the same model out of the new
            // results.
            submitOrderReportModel.OrderDocumentDetailList.Clear();
            List<Landmark.Domain.MainModule.Entities.Order> o = submitOrderReportModel.LoadOrders(specificOrderOnly, daysToSearch);
            // When LoadOrders returns null, no details are loaded and RequirePayment keeps
            // whatever value the model already held.
            if (o != null)
            {
                submitOrderReportModel.LoadOrdersDetailForManyOrders(o);
                submitOrderReportModel.RequirePayment = SubmitOrderPaymentController.RequirePayment(CheckForValidActiveAgent());
            }
            // The header is built even when no orders were found, and both PartyType application
            // entries must exist because ToString is called on them directly.
            ViewBag.OrdersHeader = SubmitOrderDocumentDetail.LoadTableHeaderColumnText(HttpContext.Application["PartyType_DirectName"].ToString(), HttpContext.Application["PartyType_ReverseName"].ToString(), submitOrderReportModel.RequirePayment);
        }
        
        private bool ReportErrors(SubmitOrderReportModel model)
        {
            bool error = false;
            // Each entry in nvRangeErrors becomes one model error keyed by its name; an empty
            // collection adds nothing and returns false.
            for (int i = 0; i < model.nvRangeErrors.Count; i++)
            {
                error = true;
                ModelState.AddModelError(model.nvRangeErrors.GetKey(i), model.nvRangeErrors.Get(i));
            }
            return error;
        }
    }
}
