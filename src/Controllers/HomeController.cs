using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// The default route's page: the menu, the county name and the legal disclaimer that the search
    /// page asks to be accepted.
    /// </summary>
    public class HomeController : _FenrizaBaseController
    {
        public ActionResult Index()
        {
            Initialize();
            return View();
        }

        public ActionResult RedirectToHome()
        {
            return RedirectToAction("Index");
        }

        public ActionResult Error()
        {
            Initialize();
            return View("Error");
        }
    }
}
