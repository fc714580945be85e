/*
 * Adds MVC helper extensions that turn an anonymous object into an ExpandoObject, render an
 * int-keyed dictionary as a drop-down, and emit a script setting a JavaScript site variable to the
 * application's base URL. GetBaseURL builds that URL from the request's authority, the application
 * path, and an HTTPS switch on the active service connection.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using ExpressMath;

namespace LandmarkWeb.Helpers
{
    public static class ExtensionMethods
    {
        public static ExpandoObject ToExpando(this object anonymousObject)
        {
            // RouteValueDictionary reads the object's public properties into name/value pairs,
            // which are then copied one by one into the expando.
            IDictionary<string, object> anonymousDictionary = new RouteValueDictionary(anonymousObject);
            IDictionary<string, object> expando = new ExpandoObject();
            foreach (var item in anonymousDictionary)
                expando.Add(item);
            return (ExpandoObject) expando;
        }

        public static MvcHtmlString DropDownList(this HtmlHelper helper, string name, Dictionary<int, string> dictionary)
        {
            var list = new SelectList(dictionary, "Key", "Value");
            return helper.DropDownList(name, list);
        }
        public static HtmlString jsBaseUrl(this HtmlHelper helper)
        {
            var tag = new TagBuilder("script");
            tag.Attributes.Add("type", "text/javascript");
            tag.InnerHtml = string.Format("var site = encodeURI(\"{0}/\");", GetBaseURL(helper.ViewContext.RequestContext));
            var script = new HtmlString(tag.ToString(TagRenderMode.Normal));

            return script;
        }

        public static string GetBaseURL(RequestContext context)
        {
            var forceHttps = Main.Instance().ServiceAgentActiveConnection.ForceHttps;

            var urlHelper = new System.Web.Mvc.UrlHelper(context);
            var builder = new UriBuilder(new System.Uri(urlHelper.RequestContext.HttpContext.Request.Url.GetLeftPart(UriPartial.Authority)));
            if (forceHttps) builder.Scheme = Uri.UriSchemeHttps;
            // Only scheme, host and port come from the request, so its own path and query are
            // dropped before ApplicationPath is resolved against them.
            return new Uri(builder.Uri, urlHelper.RequestContext.HttpContext.Request.ApplicationPath).ToString();
        }
    }
}
