/*
 * Routes payment work to a provider class chosen by the setting's provider key, matched
 * case-insensitively by upper-casing. It builds the payment page response, checks return tokens,
 * fetches a purchase token in advance, and reads the reference number and fee from a callback
 * request. Unknown keys fall through to defaults rather than throwing: a null response, a passing
 * token check, a null purchase token, a zero fee.
 */
using LandmarkWeb.Models.ExternalCreditCard.BridgePay;
using LandmarkWeb.Models.ExternalCreditCard.GovernmentWindows;
using LandmarkWeb.Models.ExternalCreditCard.nCourt;
using System.Web;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models.ExternalCreditCard.PayNowLink;

namespace LandmarkWeb.Models.ExternalCreditCard
{
    public static class ExternalCreditCard
    {
        public static ExternalCreditCardResponse GetExternalCreditCardUrl(ExternalCreditCardSetting setting, Order order, WebUser user, string path, string cancelPath, string purchaseToken)
        {
            // Logging happens before dispatch, so even an unknown provider key leaves a log entry.
            MvcApplication.LogCreditCard("Created", path);

            switch (setting.Provider.ToUpper())
            {
                case "NCOURT":
                    return new nCourtProvider(setting, order, user, path).GetUrl();
                case "GOVERNMENTWINDOW":
                    return new GovernmentWindowProvider(setting, order, user, path).GetUrl();
                case "BRIDGEPAY":
                    return new BridgePayProvider(setting, order, user, path, cancelPath, purchaseToken).GetUrl();
                case "PAYNOWLINK":
                    return new PayNowLinkProvider(setting, order, user, path, cancelPath).GetUrl();
            }

            // Callers get null, not a failed response, when no provider key matches.
            return null;
        }

        public static bool ValidateToken(string provider, string password, string url, string token)
        {
            // Only one provider key has a token check; every other key returns true without
            // looking at the token.
            switch (provider.ToUpper())
            {
                case "GOVERNMENTWINDOW":
                    // A setting holding only the password is enough, since the check hashes with
                    // the password alone.
                    return new GovernmentWindowProvider(new ExternalCreditCardSetting() { Password = password }, null, null, null).ValidateToken(url, token);
            }

            return true;
        }

        public static string GetPurchaseToken(ExternalCreditCardSetting setting, Order order, WebUser user, string path, string cancelPath, string purchaseToken)
        {
            // Only one provider key fetches a purchase token from its service; the rest return
            // null.
            switch (setting.Provider.ToUpper())
            {
                case "NCOURT":
                    return null;
                case "GOVERNMENTWINDOW":
                    return null;
                case "BRIDGEPAY":
                    return new BridgePayProvider(setting, order, user, path, cancelPath, purchaseToken).GetPurchaseToken();
                case "PAYNOWLINK":
                    return null;
            }

            return null;
        }

        public static string GetReferenceNumberFromRequest(string provider, HttpRequestBase request)
        {
            string result = null;

            switch (provider.ToUpper())
            {
                case "NCOURT":
                    result = request.Form["TransID"];
                    break;
                case "GOVERNMENTWINDOW":
                    result = request.Params["confirmation"];
                    break;
                case "BRIDGEPAY":
                    result = request.Params["r_Id"];
                    break;
                case "PAYNOWLINK":
                    result = request.Params["orderId"];
                    break;
            }

            // When the provider-specific field is missing, or the key is unknown and result stays
            // null, the form's TransID is used if non-blank, otherwise the confirmation parameter.
            if (result.IsEmpty())
            {
                result = string.IsNullOrWhiteSpace(request.Form["TransID"]) ? request.Params["confirmation"] : request.Form["TransID"];
            }

            return result;
        }

        public static decimal GetFeeFromRequest(string provider, HttpRequestBase request)
        {
            decimal result = 0;
            switch (provider.ToUpper())
            {
                case "PAYNOWLINK":
                    var fee = request.Params["fee"];

                    decimal resultFee = 0;
                    // A missing or unparsable fee, or any other provider key, leaves the fee at
                    // zero; parsing follows the current culture.
                    if (decimal.TryParse(fee, out resultFee))
                        result = resultFee;
                    break;
            }

            return result;
        }
    }
}
