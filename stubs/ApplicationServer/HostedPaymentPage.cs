// Stands in for the card vendor's hosted payment page (a billing service, HostedPaymentPage.ashx):
// it takes no payment, and its one button posts the buyer back to the site's cancel address, the way
// the site's CancelCreditCard actions accept.
using System.Web;

namespace Landmark.ServiceAgents
{
    public class HostedPaymentPage : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/html";
            context.Response.Write(string.Format("<!DOCTYPE html>\n<html><head><title>Payment</title></head><body>\n<h2>Payment</h2>\n"
                + "<p>Amount: {0}</p>\n<p>No payment is taken here.</p>\n"
                + "<form method=\"post\" action=\"{1}\"><input type=\"submit\" value=\"Cancel and return to the site\" /></form>\n</body></html>",
                HttpUtility.HtmlEncode(context.Request.QueryString["amount"]), HttpUtility.HtmlAttributeEncode(context.Request.QueryString["cancel"])));
        }
    }
}
