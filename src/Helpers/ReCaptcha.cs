/*
 * Checks a reCAPTCHA response token with the public siteverify service and maps the JSON reply
 * onto this class.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace LandmarkWeb.Helpers
{
    public class ReCaptcha
    {
        private string m_Success;
        private List<string> m_ErrorCodes;

        [JsonProperty("success")]
        public string Success
        {
            get { return m_Success; }
            set { m_Success = value; }
        }

        [JsonProperty("error-codes")]
        public List<string> ErrorCodes
        {
            get { return m_ErrorCodes; }
            set { m_ErrorCodes = value; }
        }


        /// <summary>
        /// Sends the application secret key, the token and the client IP in one GET request and
        /// deserializes the reply; a failed request throws from DownloadString.
        /// </summary>
        public static bool Validate(string EncodedResponse, string ip)
        {
            var client = new WebClient();

            var secretKey = MvcApplication.ReCaptchaSecretKey;
            var GoogleReply = client.DownloadString(string.Format("https://www.google.com/recaptcha/api/siteverify?secret={0}&response={1}&remoteip={2}", secretKey, EncodedResponse, ip));

            var captchaResponse = JsonConvert.DeserializeObject<ReCaptcha>(GoogleReply);

            // The JSON boolean arrives as a string, so the comparison ignores case to accept both
            // "true" and "True".
            return string.Equals(captchaResponse.Success, "True", StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
