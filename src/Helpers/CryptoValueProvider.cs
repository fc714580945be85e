/*
 * Supplies MVC model binding with action parameters from an encrypted query-string value named
 * "request", which is decrypted into a key/value dictionary. A key missing from that dictionary
 * falls back to the plain query-string entry. The attribute installs this provider as the
 * controller's value provider during authorization, before action parameters are bound.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Mvc;
using Landmark.Infrastructure.CrossCutting.Utility.Crypto;

namespace LandmarkWeb.Helpers
{
    public class CryptoValueProvider : IValueProvider
    {
        private NameValueCollection routeData = null;
        /// <summary>
        /// Decrypted pairs, filled by whichever of ContainsPrefix or GetValue runs first; each
        /// ContainsPrefix call decrypts again and replaces them.
        /// </summary>
        private Dictionary<string, string> dictionary = null;

        public CryptoValueProvider(NameValueCollection routeData)
        {
            this.routeData = routeData;
        }

        public bool ContainsPrefix(string prefix)
        {
            // Without an encrypted value the provider claims no prefix at all, even when the plain
            // query string has it.
            if (routeData["request"] == null) return false;

            // need to decrypt here
            dictionary = Crypto.Decrypt(routeData["request"].ToString());

            return (dictionary.ContainsKey(prefix) || routeData[prefix] != null);
        }

        public ValueProviderResult GetValue(string key)
        {
            if (dictionary == null && routeData["request"] != null) dictionary = Crypto.Decrypt(routeData["request"].ToString());
            // Encrypted values win over plain query-string values with the same key; a key found
            // in neither gives a result whose value is null.
            string result = dictionary != null && dictionary.ContainsKey(key) ? dictionary[key] : routeData[key];

            return new ValueProviderResult(result, result, System.Globalization.CultureInfo.CurrentCulture);
        }
    }

    public class CryptoValueProviderAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            filterContext.Controller.ValueProvider = new CryptoValueProvider(filterContext.HttpContext.Request.QueryString);
        }
    }
}
