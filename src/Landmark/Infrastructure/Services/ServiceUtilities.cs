using System;
using System.ServiceModel;

namespace Landmark.Infrastructure.Services
{
    /// <summary>
    /// Builds WCF clients for outside SOAP services from a URL alone (no client section in
    /// Web.config).
    /// </summary>
    public static class ServiceUtilities
    {
        /// <summary>
        /// A channel factory for contract T at url over basic HTTP (transport security for an
        /// https url). timeoutMinutes bounds opening, sending, receiving and closing.
        /// </summary>
        public static ChannelFactory<T> GetChannelFactory<T>(string url, int timeoutMinutes)
        {
            var address = new Uri(url);
            var binding = new BasicHttpBinding(address.Scheme == Uri.UriSchemeHttps
                ? BasicHttpSecurityMode.Transport
                : BasicHttpSecurityMode.None);

            TimeSpan timeout = TimeSpan.FromMinutes(timeoutMinutes > 0 ? timeoutMinutes : 1);
            binding.OpenTimeout = timeout;
            binding.SendTimeout = timeout;
            binding.ReceiveTimeout = timeout;
            binding.CloseTimeout = timeout;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;

            return new ChannelFactory<T>(binding, new EndpointAddress(address));
        }
    }
}
