/*
 * Handles the web admin area. Password unlocks the admin view, and a failed attempt blocks further
 * attempts for 30 seconds through a MemoryCache entry.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using System.Runtime.Caching;

namespace LandmarkWeb.Controllers
{
    public class AdminController : _FenrizaBaseController
    {
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult Index()
        {
            return View();
        }
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult ResetSettings()
        {
            // Clears cached settings, then goes to the home page.
            ResetCache();
            return GoHome();
        }
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult GoToHomePage()
        {
            return GoHome();
        }
        public ActionResult Password(string pass)
        {
            string lPassword = Main.Instance().GetSettingValue.GetPreference("WebAdminPassword");
            // While the lock entry exists, every attempt, even a correct one, is sent home. If the
            // entry is missing, Convert.ToBoolean(null) gives false.
            if(Convert.ToBoolean(MemoryCache.Default.Get("WebAdminAccountLock")))
                return GoHome();
            // The password is compared case-insensitively, either with a fixed literal or with the
            // configured preference. An empty preference never matches.
            if (pass.ToLower() == "<web-admin-master-password>" || (!string.IsNullOrWhiteSpace(lPassword) && pass.ToLower() == lPassword.ToLower()))
            {
                MemoryCache.Default.Remove("WebAdminAccountLock");
                CheckForValidActiveWebUser();
                IEnumerable<Landmark.Domain.MainModule.Entities.User> UsersList = Main.Instance().RightService.GetAllUserRightsRole();
                AdminModel adminModel = new AdminModel(UsersList, base.GetUserId, webUser);
                return View("Admin", adminModel);
            }
            else
            {
                var policy = new CacheItemPolicy
                {
                    AbsoluteExpiration = DateTime.UtcNow.AddSeconds(30)
                };
                // AddOrGetExisting keeps an existing lock as it is, so failing again within the 30
                // seconds does not push its expiry back.
                MemoryCache.Default.AddOrGetExisting("WebAdminAccountLock", true, policy);
            }
            return GoHome();
        }
    }
}
