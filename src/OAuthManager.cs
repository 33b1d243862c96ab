using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Fetches OAuth 2.0 access tokens with client credentials.
    /// </summary>
    public class OAuthManager
    {
        private readonly string _tokenUri;
        private readonly string _clientId;
        private readonly string _clientSecret;

        /// <summary>
        ///     Initializes a new instance of the <see cref="OAuthManager"/> class.
        /// </summary>
        /// <param name="host">The token host; a host given with its scheme is used as it is, others take https.</param>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientSecret">The client secret.</param>
        public OAuthManager(string host, string clientId, string clientSecret)
        {
            Guard.IsNullOrWhiteSpace(host, "host");

            _tokenUri = (host.Contains("://") ? host : "https://" + host).TrimEnd('/') + "/authentication/v1/authenticate";
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        ///     Requests an access token. An error status does not throw: it gives a response with
        ///     the status code and the error body.
        /// </summary>
        public async Task<TokenResponse> GetOAuth2AccessToken()
        {
            var form = new Dictionary<string, string>
            {
                { "client_id", _clientId },
                { "client_secret", _clientSecret },
                { "grant_type", "client_credentials" }
            };

            using (var client = new HttpClient())
            using (var response = await client.PostAsync(_tokenUri, new FormUrlEncodedContent(form)).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var result = response.IsSuccessStatusCode
                    ? JsonConvert.DeserializeObject<TokenResponse>(body)
                    : new TokenResponse { ErrorResponse = JsonConvert.DeserializeObject<TokenErrorResponse>(body) };
                result.StatusCode = response.StatusCode;
                return result;
            }
        }
    }
}
