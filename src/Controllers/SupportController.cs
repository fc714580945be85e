using LandmarkWeb.Models;
using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;
using System;

namespace LandmarkWeb.Controllers
{

    public class SupportController : System.Web.Mvc.Controller
    {
        #region Main Method
        public System.Web.Mvc.ActionResult Index()
        {
            // The questions and details for FAQ sections 04 and 05 are fetched through
            // Main.Instance().GetSettingValue on each request and handed to the view by ViewBag,
            // so the view must use these four key names.
            ViewBag.FaqSection04Question = Main.Instance().GetSettingValue.GetFaqSection04Question();
            ViewBag.FaqSection04Detail = Main.Instance().GetSettingValue.GetFaqSection04Detail();
            ViewBag.FaqSection05Question = Main.Instance().GetSettingValue.GetFaqSection05Question();
            ViewBag.FaqSection05Detail = Main.Instance().GetSettingValue.GetFaqSection05Detail();

            // Renders the Index view by convention, which reads the ViewBag values set above.
            return View();
        }
        #endregion Main Method
    }
}
