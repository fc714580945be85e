/*
 * Allows one active login per web user. It keeps, in the application-wide HttpRuntime cache, the
 * GUID of the session that holds each user. A session gets its GUID in Session["LoginGUID"]. The
 * login check claims the cache slot when it is empty and rejects a different GUID.
 * WebUserUpdateLastUse re-inserts the entry to push back its absolute expiry, and
 * WebUserRemoveFromCache frees the slot. The timeout in minutes is loaded once into a static
 * field, and a value below 1 switches the whole check off. GetIPAddress separately reports the
 * client address.
 */
using System;
using System.Collections.Generic;
using System.Web.Caching;
using Newtonsoft.Json;
using System.Web;

namespace LandmarkWeb.Content
{
    public static class WebUserSessionLimits
    {
        /// <summary>
        /// -1 means not yet loaded. Once read from settings, the value is kept for the life of the
        /// process.
        /// </summary>
        static int _TimeOutValue = -1;
        static string WebUserCacheKey(long webUserId)
        {
            // Per-user key prefix: user 42 gives "42webUserId", which is then extended with
            // "LoginGUID" and "LoginGUIDTime".
            return string.Format("{0}webUserId", webUserId);
        }

        /// <summary>
        /// Returns false only when the cache holds another session's GUID for this user. The reason
        /// is appended to msgLogonAdditionalErrors, after a "&lt;br /&gt;" if it already has text.
        /// Ids of 0 or less always pass.
        /// </summary>
        public static bool WebUserUsingOnlyOneSession(long webUserId, ref string msgLogonAdditionalErrors)
        {
            GetTimeOutValue();
            if (_TimeOutValue < 1)
                return true;

            if (webUserId > 0)
            {
                string WebUserCacheKey = WebUserSessionLimits.WebUserCacheKey(webUserId);
                string WebUserCacheKeyLoginGUID = WebUserCacheKey + "LoginGUID";
                string back = Convert.ToString(System.Web.HttpRuntime.Cache[WebUserCacheKeyLoginGUID]);
                string s = Convert.ToString(System.Web.HttpContext.Current.Session["LoginGUID"]);
                // The GUID is created once per session, so later calls from the same session match
                // the cached value.
                if (string.IsNullOrWhiteSpace(s))
                    System.Web.HttpContext.Current.Session["LoginGUID"] = s = Guid.NewGuid().ToString();

                if (!string.IsNullOrWhiteSpace(back) && s != back)
                {
                    msgLogonAdditionalErrors = msgLogonAdditionalErrors + (msgLogonAdditionalErrors == string.Empty ? string.Empty : "<br />");
                    if (System.Web.HttpRuntime.Cache[WebUserCacheKeyLoginGUID + "Time"] != null)
                    {
                        DateTime expires = Convert.ToDateTime(System.Web.HttpRuntime.Cache[WebUserCacheKeyLoginGUID + "Time"]);
                        int Minutes = expires.Subtract(DateTime.UtcNow).Minutes;
                        int Seconds = expires.Subtract(DateTime.UtcNow).Seconds;
                        msgLogonAdditionalErrors = msgLogonAdditionalErrors + 
                                string.Format("The prior session was not logged off.  The existing session will expire in {0} minutes and {1} seconds, if it remains inactive."
                                    , Minutes, Seconds);
                    }
                    else
                        msgLogonAdditionalErrors = msgLogonAdditionalErrors +
                           string.Format("The prior session was not logged off.");

                    return false;
                }

                // Claims the slot only when it is empty; a matching session is not refreshed here,
                // which is left to WebUserUpdateLastUse.
                if (string.IsNullOrWhiteSpace(back))
                    AddCache(WebUserCacheKeyLoginGUID, s);
            }

            return true;
        }

        static void AddCache(string webUserCacheKey, string sessionLoginGUID)
        {
            // Both entries share one absolute expiry. The Time entry stores that expiry so the
            // login check can report how long the other session has left.
            DateTime expires = DateTime.UtcNow.AddMinutes(_TimeOutValue);
            System.Web.HttpRuntime.Cache.Insert(webUserCacheKey, sessionLoginGUID, null,
                  expires, System.Web.Caching.Cache.NoSlidingExpiration);
            System.Web.HttpRuntime.Cache.Insert(webUserCacheKey + "Time", expires, null,
                  expires, System.Web.Caching.Cache.NoSlidingExpiration);
        }

        static void GetTimeOutValue()
        {
            // Only a default location equal to "INTERNALWEB", ignoring case, uses the internal-web
            // timeout; every other value uses the external one.
            if (_TimeOutValue == -1)
                if (!string.Equals(Main.Instance().GetDefaultLocation, "INTERNALWEB", StringComparison.CurrentCultureIgnoreCase))
                    _TimeOutValue = Main.Instance().GetSettingValue.GetWebUserInactiveTimeOutExternalWeb();
                else
                    _TimeOutValue = Main.Instance().GetSettingValue.GetWebUserInactiveTimeOutInternalWeb();
        }

        public static void WebUserRemoveFromCache(long webUserId)
        {
            GetTimeOutValue();
            if (_TimeOutValue < 1)
                return;

            string WebUserCacheKey = WebUserSessionLimits.WebUserCacheKey(webUserId);
            // Frees the slot without checking which session holds it.
            System.Web.HttpRuntime.Cache.Remove(WebUserCacheKey + "LoginGUID");
            System.Web.HttpRuntime.Cache.Remove(WebUserCacheKey + "LoginGUIDTime");
        }

        public static void WebUserUpdateLastUse(long webUserId)
        {
            GetTimeOutValue();
            string guidInSession = Convert.ToString(System.Web.HttpContext.Current.Session["LoginGUID"]);
            if (_TimeOutValue < 1 || string.IsNullOrWhiteSpace(guidInSession))
                return;
            string KeyGUID = WebUserSessionLimits.WebUserCacheKey(webUserId) + "LoginGUID";
            // Re-inserting restarts the expiry and overwrites the stored GUID with this session's
            // GUID.
            AddCache(KeyGUID, guidInSession);
        }

       public static string GetIPAddress()
        {
            System.Web.HttpContext context = System.Web.HttpContext.Current;
            string ipAddress = context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (string.IsNullOrEmpty(ipAddress))
            {
                return context.Request.ServerVariables["REMOTE_ADDR"];
            }
            else
            {
                // When a forwarded-for header is present, its first comma-separated entry is
                // returned as is, without trimming.
                string[] addresses = ipAddress.Split(',');
                return addresses[0];
            }
        }


        #region WebUserCache class that stores information on a user.
        class userInfo
        {
            public userInfo()
            {
                Init(string.Empty, DateTime.UtcNow);
            }

            public userInfo(string ipAddress, DateTime expires)
            {
                Init(ipAddress, expires);
            }

            public void Init(string ipAddress, DateTime expires)
            {
                this.ipAddress = ipAddress;
                this.expires = expires;
            }

            public string ipAddress { get; set; }
            public DateTime expires { get; set; }

        }
        #endregion
    }
}
