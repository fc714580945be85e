/*
 * Stops a form post with the same anti-forgery token as the last one seen in this session. The
 * last token is kept in Session["LastProcessedToken"], and requests without the field pass through
 * untouched. A repeat is only recorded as a model error: the action still runs, so it has to check
 * ModelState to skip the work.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class PreventDuplicateRequestAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (HttpContext.Current.Request["__RequestVerificationToken"] == null) return;

            var currentToken = HttpContext.Current.Request["__RequestVerificationToken"].ToString();

            if (HttpContext.Current.Session["LastProcessedToken"] == null)
            {
                HttpContext.Current.Session["LastProcessedToken"] = currentToken;
            }
            else
            {
                lock (HttpContext.Current.Session["LastProcessedToken"])
                {
                    var lastSavedToken = HttpContext.Current.Session["LastProcessedToken"].ToString();
                    if (lastSavedToken == currentToken)
                    {
                        // The stored token is left unchanged, so a third post of the same token is
                        // flagged too.
                        filterContext.Controller.ViewData.ModelState.AddModelError("", "Looks like you accidentally tried to double submit.");
                        return;
                    }
                    HttpContext.Current.Session["LastProcessedToken"] = currentToken;
                }
            }
        }
    }
}
