/*
 * Outcome of a provider's payment-page request: success flag, error message, target URL, and
 * optional form data to post.
 */
namespace LandmarkWeb.Models.ExternalCreditCard
{
    public class ExternalCreditCardResponse
    {
        public ExternalCreditCardResponse(bool success, string message, string url)
        {
            Success = success;
            Message = message;
            Url = url;
        }

        public bool Success { get; set; }
        public string Message { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// When true, PostData holds JSON of the form fields to send to Url.
        /// </summary>
        public bool Post { get; set; }
        public string PostData { get; set; }
    }
}
