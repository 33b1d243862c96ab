/*
 * These are JSON shapes for a token service's success and error replies. Attributes map the JSON
 * key names to the properties.
 */
using Newtonsoft.Json;
using System.Net;

namespace Autodesk.Dorvanex.Net.Http
{
    public class TokenErrorResponse
    {
        [JsonProperty(PropertyName = "developerMessage")]
        public string DeveloperMessage { get; set; }

        [JsonProperty(PropertyName = "userMessage")]
        public string UserMessage { get; set; }

        [JsonProperty(PropertyName = "errorCode")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// The key contains a space, so it must match "more info" exactly.
        /// </summary>
        [JsonProperty(PropertyName = "more info")]
        public string MoreInfo { get; set; }
    }

    public class TokenResponse
    {
        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Expiry is kept as the raw string, not a number.
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public string ExpirationTime { get; set; }

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public TokenErrorResponse ErrorResponse { get; set; }
    }
}
