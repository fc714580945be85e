using System;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;
using LandmarkWeb.Models;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// Logs users on (an agent's user by user name, a web user by e-mail), keeps who is logged on in
    /// the session as the site reads it, and shows the account page.
    /// </summary>
    public class AccountController : _FenrizaBaseController
    {
        const string cAnonymousFirstName = "AnonymousShoppingCart";

        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult LogOn()
        {
            Initialize(".blue");
            return View(new LogOnModel());
        }

        [HttpPost]
        public ActionResult LogOn(LogOnModel model)
        {
            Initialize(".blue");
            Agent agent;
            string message = string.Empty;
            long userId, webUserId;
            if (ModelState.IsValid && model.IsValid(model.UserName ?? string.Empty, model.Password ?? string.Empty, out agent, out message, out userId, out webUserId))
            {
                SetUserSessionInfo(true, model.UserName.Trim(), userId, webUserId, agent != null ? agent.Id.ToString() : "0");
                string redirectTo = RedirectToTempDataIfDefined();
                return redirectTo != string.Empty ? (ActionResult)Redirect(redirectTo) : GoHome();
            }
            ModelState.AddModelError(string.Empty, string.IsNullOrWhiteSpace(message) ? "The user name or password provided is incorrect." : message);
            return View(model);
        }

        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult AccountInfo()
        {
            if (Main.Instance().IsWebUserLoggedIn)
                return RedirectToAction("AccountInfoWebUser", "AccountWebUser");
            if (Session["userName"] == null)
                return GoLogon();
            Initialize(".blue");
            return View(new AccountInformationModel(Session["userName"].ToString()));
        }

        /// <summary>
        /// Ends the log-on with the session: Session_OnEnd then releases the web user's one-session slot.
        /// </summary>
        public ActionResult LogOff()
        {
            Session.Abandon();
            return GoHome();
        }

        /// <summary>
        /// Sets (loggedOn true) or clears the session values that tell who is logged on.
        /// </summary>
        public static void SetUserSessionInfo(bool loggedOn, string userName, long userId, long webUserId, string agentId)
        {
            var session = System.Web.HttpContext.Current.Session;
            session["userName"] = loggedOn ? userName : null;
            session["userId"] = loggedOn ? (object)userId : null;
            session["webuserId"] = loggedOn && webUserId > 0 ? (object)webUserId : null;
            session["agentId"] = loggedOn ? agentId : null;
            long agent;
            session["agentloggedin"] = loggedOn && long.TryParse(agentId, out agent) && agent > 0 ? Main<Agent>.GetById(agent) : null;
        }

        /// <summary>
        /// Logs the anonymous cart user made by AnonymousWebUserAndLogonCreate on.
        /// </summary>
        public static void SetUserSessionInfoAnonymousShopper()
        {
            WebUser webUser = Main.Instance().ActiveWebUser;
            if (webUser != null)
                SetUserSessionInfo(true, webUser.UserName, GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID, webUser.Id, "0");
        }

        /// <summary>
        /// A visitor who shops without an account gets a web user of his own, marked as anonymous
        /// by its first name, for the life of the cart.
        /// </summary>
        public static void AnonymousWebUserAndLogonCreate()
        {
            WebUser webUser = WebUser.CreateNew();
            webUser.FirstName = cAnonymousFirstName;
            webUser.Email = webUser.UserName = Guid.NewGuid().ToString("N") + "@anonymous.invalid";
            webUser.Authenticated = true;
            Main.Instance().WebUserService.Add(webUser);
            System.Web.HttpContext.Current.Session["webuserId"] = webUser.Id;
        }

        public static void AnonymousWebUserAndLogonDelete(long webUserId)
        {
            WebUser webUser = Main<WebUser>.GetById(webUserId);
            if (webUser != null && string.Equals(webUser.FirstName, cAnonymousFirstName, StringComparison.OrdinalIgnoreCase))
                Main<WebUser>.Delete(webUser);
            SetUserSessionInfo(false, null, 0, 0, null);
        }
    }
}
