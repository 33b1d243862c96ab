using System;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Class that abstracts OAuth2.0 authentication.
    /// </summary>
    public class OAuth2RequestSigner : IWebServiceRequestSigner
    {
        private string _accessToken;
        private string _host;
        private DateTime? _tokenExpirationTime;

        /// <summary>
        ///     Initializes a new instance of the <see cref="OAuth2RequestSigner"/> class.
        /// </summary>
        public OAuth2RequestSigner()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="OAuth2RequestSigner"/> class.
        /// </summary>
        /// <param name="host">Name of host.</param>
        public OAuth2RequestSigner(string host)
        {
            _host = host;
        }

        private bool IsTokenValid()
        {
            if (string.IsNullOrWhiteSpace(_accessToken))
            {
                return false;
            }
            if (_tokenExpirationTime.HasValue)
            {
                // The token is valid only while the adjusted expiry is still in the future.
                return _tokenExpirationTime.Value.Subtract(DateTime.UtcNow).TotalSeconds > 0;
            }
            // With no expiry recorded, the token counts as invalid, so it is fetched again.
            return false;
        }

        /// <summary>
        ///     Set the Authorization header to a OAuth token.
        /// </summary>
        /// <param name="data">Request metadata.</param>
        /// <param name="config">Web service configuration.</param>
        /// <param name="credentials">The client secret and id.</param>
        /// <returns></returns>
        public async Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials)
        {
            if (!IsTokenValid())
            {
                // The token host is the configured host if set, otherwise the host of the request
                // being signed.
                var manager = new OAuthManager(_host ?? data.RequestUri.Host, credentials.AccessKey, credentials.SecretKey);
                var response = await manager.GetOAuth2AccessToken().ConfigureAwait(false);
                // The expiry is brought forward by 60 seconds so a token is not sent just as it
                // lapses. For example, an expiration of 3600 is treated as expiring after 3540
                // seconds. A value that is not an integer throws from Convert.ToInt32.
                _tokenExpirationTime = DateTime.UtcNow.AddSeconds(Convert.ToInt32(response.ExpirationTime) - 60);
                _accessToken = response.AccessToken;
            }
            // Replaces any existing Authorization header with the cached token.
            data.Headers["Authorization"] = "Bearer " + _accessToken;
        }
    }
}
