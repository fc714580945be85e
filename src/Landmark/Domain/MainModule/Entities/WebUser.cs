using System;
using System.Security.Cryptography;
using System.Text;
using FENRIZA.Domain.Core.Entities;
using Landmark.ServiceAgents;
using Newtonsoft.Json;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A public web account (customer or subscriber). A sub account points to its master through
    /// MasterAccountId; a subscription is paid up to PaidToDate at SubscriberLevel, with
    /// SubscriptionBank units left for quantity based subscriptions.
    /// </summary>
    public class WebUser : IObjectWithChangeTracker, IWebUser
    {
        private const int HashIterations = 1000;

        public long Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }

        /// <summary>
        /// 1 when PasswordHash holds a hash made by ChangePassword, 0 when it holds the plain text.
        /// </summary>
        public int PasswordSalt { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string PhoneNumber { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Website { get; set; }
        public bool Active { get; set; }
        public bool Authenticated { get; set; }
        public bool? IsTermsOfUseAgreed { get; set; }
        public bool? WantReceiptEmail { get; set; }
        public long? AgentId { get; set; }
        public long? MasterAccountId { get; set; }
        public int SubscriberLevel { get; set; }
        public int? SubscriptionBank { get; set; }
        public string SubscriptionType { get; set; }
        public DateTime? PaidToDate { get; set; }
        public int LoginCount { get; set; }
        public long? CreateByUserId { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? ModifyByUserId { get; set; }
        public DateTime? ModifyDate { get; set; }

        /// <summary>
        /// The subscriber level while the subscription is paid up (PaidToDate today or later), else 0.
        /// </summary>
        [JsonIgnore]
        public int ActiveSubscriptionLevel
        {
            get { return PaidToDate.HasValue && PaidToDate.Value.Date >= DateTime.Today ? SubscriberLevel : 0; }
        }

        [JsonIgnore]
        public bool IsSubscriber
        {
            get { return ActiveSubscriptionLevel > 0; }
        }

        public static WebUser CreateNew()
        {
            return new WebUser { Active = true, CreateDate = DateTime.Now };
        }

        public static WebUser GetById(long id)
        {
            return ProxyLocator<WebUser>.Service().GetById(id);
        }

        /// <summary>
        /// Stores the password as "1000:" + salt + ":" + hash, salt and hash each 16 bytes in hex
        /// (70 characters in all), the hash being PBKDF2 (HMAC-SHA1, 1000 iterations); PasswordSalt
        /// becomes 1 to mark the value as hashed.
        /// </summary>
        public void ChangePassword(string password)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            byte[] hash;
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, salt, HashIterations))
            {
                hash = pbkdf2.GetBytes(16);
            }
            PasswordHash = HashIterations + ":" + ToHex(salt) + ":" + ToHex(hash);
            PasswordSalt = 1;
        }

        private static string ToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
