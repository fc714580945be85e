/*
 * Builds a signed form post for a hosted payment page and verifies the token that comes back.
 * GetUrl joins the form fields except token as name=value pairs, hashes that string with the
 * configured password as crypt salt, and stores the digest in token. ValidateToken rebuilds the
 * signed string from the return URL by removing token and confirmation, hashes it the same way and
 * compares.
 */
using Landmark.Domain.MainModule.Entities;
using Newtonsoft.Json;
using PasswordSharp;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace LandmarkWeb.Models.ExternalCreditCard.GovernmentWindows
{
    public class GovernmentWindowProvider
    {
        private readonly ExternalCreditCardSetting _setting;
        private readonly Order _order;
        private readonly WebUser _user;
        private readonly string _path;

        public GovernmentWindowProvider(ExternalCreditCardSetting setting, Order order, WebUser user, string path)
        {
            _setting = setting;
            _order = order;
            _user = user;
            _path = path;
        }

        public ExternalCreditCardResponse GetUrl()
        {
            var total = this._order.Documents
                .SelectMany(x => x.DocumentFees)
                .Sum(x => x.DisburseAmount);

            // The amount keeps at most two decimals and drops trailing zeros, so 12.50 becomes
            // "12.5" and 10.00 becomes "10".
            GovernmentWindowPostData postdata = new GovernmentWindowPostData
            {
                amount = total.ToString("0.##"),
                office = "records",
                note = this._order.Id.ToString(),
                payonly = "yes",
                return_url = _path
            };

            // Sorting property names fixes the order as amount, note, office, payonly, return_url;
            // renaming or adding a property changes the signed string and so the token.
            var postDataProps = postdata
                .GetType()
                .GetProperties()
                .OrderBy(x => x.Name)
                .Where(x => x.Name != "token")
                .Select(x => string.Format("{0}={1}", x.Name, x.GetValue(postdata, null)));
            string data = string.Join("&", postDataProps);

            // The crypt output is '$'-separated, so the last segment is the digest without the
            // salt.
            var hashBrowns = CryptUtils.Crypt(data, "$5$" + this._setting.Password + "$").Split('$');
            postdata.token = hashBrowns[hashBrowns.Length - 1];

            return new ExternalCreditCardResponse(true, null, this._setting.ExternalUrl)
            {
                Post = true,
                PostData = JsonConvert.SerializeObject(postdata)
            };
        }

        public bool ValidateToken(string url, string token)
        {
            // The token pair goes with its trailing '&' and confirmation with its leading '&':
            // "a=1&token=T&b=2&confirmation=C" becomes "a=1&b=2".
            var checkToken = new Regex("token=[^&]+&").Replace(url, "");
            checkToken = new Regex("&confirmation=[^&]+").Replace(checkToken, "");

            var hashBrowns = CryptUtils.Crypt(checkToken, "$5$" + this._setting.Password + "$").Split('$');
            var expectedToken = hashBrowns[hashBrowns.Length - 1];

            // A blank token or empty digest fails; otherwise the trimmed token must match exactly,
            // case included.
            if (string.IsNullOrWhiteSpace(token) || string.IsNullOrEmpty(expectedToken))
                return false;

            return string.Equals(expectedToken, token.Trim(), System.StringComparison.Ordinal);
        }
    }

    class GovernmentWindowPostData
    {
        public string amount { get; set; }
        public string office { get; set; }
        public string note { get; set; }
        public string payonly { get; set; }
        public string return_url { get; set; }
        public string token { get; set; }
    }
}
