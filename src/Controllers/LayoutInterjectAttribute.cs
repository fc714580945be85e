using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// Renders the view that the action returns inside the named layout (looked up like a view,
    /// e.g. ~/Views/Shared/_MarriageKioskLayout.cshtml) instead of the site's default layout.
    /// </summary>
    public class LayoutInterjectAttribute : ActionFilterAttribute
    {
        private readonly string masterName;

        public LayoutInterjectAttribute(string masterName)
        {
            this.masterName = masterName;
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            var result = filterContext.Result as ViewResult;
            if (result != null) result.MasterName = masterName;
        }
    }
}
