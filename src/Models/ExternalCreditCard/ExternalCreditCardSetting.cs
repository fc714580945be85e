/*
 * Per-provider service and credential settings; Token is sent as the organization GUID by the
 * provider that uses it.
 */
namespace LandmarkWeb.Models.ExternalCreditCard
{
    public class ExternalCreditCardSetting
    {
        public string Provider { get; set; }
        public string ServiceUrl { get; set; }
        public string ExternalUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
    }
}
