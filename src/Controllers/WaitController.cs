/*
 * Shows a waiting page that links back to Continue, and Continue redirects to the
 * ExternalCreditCard action with route values read from session entries. Those entries must be set
 * before Continue runs; any missing entry becomes an empty string.
 */
using System;
using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    public class WaitController : _FenrizaBaseController
    {

        public ActionResult Index()
        {
            ViewBag.PageURL = string.Format("{0}://{1}{2}", URLScheme(Request.Url), Request.Url.Authority, Url.Content("~")) + "Wait/Continue";
            Initialize(".blue");
            return View();
        }

        public ActionResult Continue()
        {
            var strController = "ExternalCreditCard";
            var strAction = GetSession("CC_Wait_ReturnController");
            var route = new
            {
                reference = GetSession("CC_Wait_reference"),
                guid = GetSession("CC_Wait_guid"),
                method = GetSession("CC_Wait_method"),
                certified = GetSession("CC_Wait_certified"),
                username = GetSession("CC_Wait_username"),
                token = GetSession("CC_Wait_token"),
                ptgorderid = GetSession("CC_Wait_ptgorderid"),
                payprogcontrol = GetSession("CC_Wait_payprogcontrol"),
                waitcontinue = "proceed",
                ptgtranid = GetSession("CC_Wait_tranid"),
                ptgfee = GetSession("CC_Wait_fee"),
                ptgprovider = GetSession("CC_Wait_ptgprovider")
            };
            // RedirectToAction takes the action name first, so ExternalCreditCard is the action
            // and the session value names the controller.
            return RedirectToAction(strController, strAction, route);
        }

        private string GetSession(string key)
        {
            // A missing key gives an empty string instead of a NullReferenceException.
            return Session[key] == null ? "" : Session[key].ToString();
        }
    }
}
