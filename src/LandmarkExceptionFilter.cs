using System.Web.Mvc;

namespace LandmarkWeb
{
    /// <summary>
    /// Logs every exception an action throws; HandleErrorAttribute, registered after it, then shows the error view.
    /// </summary>
    public class LandmarkExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext filterContext)
        {
            MvcApplication.LogError(filterContext.Exception);
        }
    }
}
