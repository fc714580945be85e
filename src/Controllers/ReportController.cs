/*
 * Serves the web reports page and, as JSON, the Crystal and SSRS queries shown on the web, grouped
 * by query group, with their parameters and combo choices. Both actions return null unless the
 * current user has the WebReports permission. The grouped list is built on a session's first call
 * and then read back from Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;

namespace LandmarkWeb.Controllers
{
    public class ReportController : _FenrizaBaseController
    {

        public ActionResult Index()
        {
            if (!Main.Instance().CurrentUserHasPermission("WebReports")) return null;
            Initialize(".blue");
            return View();
        }


        [HttpPost]
        public JsonResult GetQueries()
        {
            if (!Main.Instance().CurrentUserHasPermission("WebReports")) return null;
            // Only the first call in a session builds the list; later calls serialize whatever was
            // stored under this key.
            if (Session["Report_GetQueries"] == null)
            {
                var supported = new List<string> { "Crystal", "SSRS" };
                // A query is kept only if it has a non-blank Description, ShowOnWeb is true (null
                // counts as false) and QueryType matches Crystal or SSRS ignoring case, so "ssrs"
                // passes. A blank group becomes "" and sorts first.
                var queries = MvcApplication.Queries.Where(x => !string.IsNullOrWhiteSpace(x.Description) && (x.ShowOnWeb.GetValueOrDefault() && supported.Any(y => string.Equals(x.QueryType, y, StringComparison.CurrentCultureIgnoreCase))))
                    .Select(x => new
                    {
                        QueryGroup = (string.IsNullOrWhiteSpace(x.QueryGroup) ? "" : x.QueryGroup.Trim()),
                        x.Description,
                        x.Id,
                        Parameters = x.QueryParameters.Select(y =>
                        {
                            // A null Required becomes false, and ComboItems starts empty, so a
                            // parameter without a combo list serializes an empty array.
                            var parameter = new { y.Parameter, y.ParameterType, y.DefaultValue, y.Prompt, Required = y.Required.GetValueOrDefault(), ComboItems = new List<LookupListComboItem>() };
                            if (!string.IsNullOrWhiteSpace(y.ComboListValue))
                            {
                                try
                                {
                                    // If this lookup throws, the error is swallowed and the
                                    // parameter keeps an empty list.
                                    parameter.ComboItems.AddRange(Main.Instance().QueryService.GetComboListItems(y.ComboListValue));
                                }
                                catch
                                {
                                }
                            }
                            return parameter;
                        }).ToList()
                    })
                    .GroupBy(x => x.QueryGroup).OrderBy(x => x.Key).Select(x => new { QueryGroup = x.Key, Queries = x.ToList() });
                Session["Report_GetQueries"] = queries;
                return Json(queries);
            }
            return Json(Session["Report_GetQueries"]);
        }

 
    }
}
