using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// Provides metods for generating the cache key for rest service cache provider.
    /// </summary>
    public class RestServiceRequestKeyGenerator
    {
        /// <summary>
        /// Generates the response cache key per user for HTTP GET operations.
        /// </summary>
        /// <param name="request">The request instance.</param>
        /// <returns>The cache key</returns>
        public string GeneratePerUserKey(HttpRequestMessage request)
        {
            return GeneratePerUserKey(request, null);
        }
        
        /// <summary>
        /// Generates the response cache key per user for HTTP GET operations.
        /// </summary>
        /// <param name="requestData">The request data instance.</param>
        /// <returns>The cache key</returns>
        public string GeneratePerUserKey(IRequestMetadata requestData)
        {
            return GeneratePerUserKey(requestData, null);
        }

        /// <summary>
        /// Generates the response cache key per user for HTTP GET operations.
        /// </summary>
        /// <param name="requestData">The request data instance.</param>
        /// <param name="context">The execution context</param>
        /// <returns>The cache key</returns>
        public string GeneratePerUserKey(IRequestMetadata requestData, IExecutionContext context)
        {
            Guard.IsNull(requestData, "requestData");

            string user = null;
            // The ctx-user header takes priority; ctx-identity is used only when ctx-user is
            // absent.
            if (!requestData.Headers.TryGetValue("x-ads-ctx-user", out user))
            {
                requestData.Headers.TryGetValue("x-ads-ctx-identity", out user);
            }
                
            var sb = new StringBuilder();
            AppendPerUserPortion(sb, user, requestData.Method, requestData.RequestUri, context);
            AppendHttpInformation(requestData, sb);
                    
            return sb.ToString();
        }

        /// <summary>
        /// Generates the response cache key per user for HTTP GET operations.
        /// </summary>
        /// <param name="request">The request instance.</param>
        /// <param name="context">The execution context</param>
        /// <returns>The cache key</returns>
        public string GeneratePerUserKey(HttpRequestMessage request, IExecutionContext context)
        {
            Guard.IsNull(request, "request");
            
            var sb = new StringBuilder();

            string user = null;
            if (!request.Headers.TryGetValue("x-ads-ctx-user", out user))
            {
                request.Headers.TryGetValue("x-ads-ctx-identity", out user);
            }
             
            AppendPerUserPortion(sb, user, request.Method, request.RequestUri, context);
            AppendHttpInformation(request, sb);
            
            return sb.ToString();
        }

        /// <summary>
        /// Generates the response cache key for HTTP GET operations.
        /// </summary>
        /// <param name="requestData">The request data.</param>
        /// <returns>The cache key</returns>
        public string GenerateKey(IRequestMetadata requestData)
        {
            Guard.IsNull(requestData, "requestData");

            // This key has no user portion, so it is shared by all callers.
            var sb = new StringBuilder();
            AppendHttpInformation(requestData, sb);
            
            return sb.ToString();
        }

        /// <summary>
        /// Generates the response cache key for HTTP GET operations.
        /// </summary>
        /// <param name="request">The request instance.</param>
        /// <returns>The cache key</returns>
        public string GenerateKey(HttpRequestMessage request)
        {
            Guard.IsNull(request, "request");
            
            var sb = new StringBuilder();
            AppendHttpInformation(request, sb);
            
            return sb.ToString();
        }

        private void AppendHttpInformation(IRequestMetadata requestData, StringBuilder builder)
        {
            string accept = null;
            requestData.Headers.TryGetValue("Accept", out accept);
            AppendHttpInformation(builder, requestData.Method, requestData.RequestUri, accept);
        }

        private void AppendHttpInformation(HttpRequestMessage request, StringBuilder builder)
        {
            string accept = null;
            if (request.Headers.Accept != null)
            {
                // Uses the formatted Accept list, so requests that differ only in Accept are
                // cached separately.
                accept = request.Headers.Accept.ToString();
            }
            AppendHttpInformation(builder, request.Method, request.RequestUri, accept);
        }

        private void AppendHttpInformation(StringBuilder builder, HttpMethod method, Uri uri, string acceptHeader)
        {
            builder.AppendFormat("{0}-{1}", method, uri);
            if (!string.IsNullOrWhiteSpace(acceptHeader))
            {
                builder.AppendFormat("-{0}", acceptHeader);
            }
        }

        private void AppendPerUserPortion(StringBuilder builder, string user, HttpMethod method, Uri requestUri, IExecutionContext context)
        {
            Claim userContextClaim = null;
                        
            // ClaimsPrincipal.Current depends on the thread's current principal; the context
            // argument is not used here.
            ClaimsPrincipal currentPrincipal = ClaimsPrincipal.Current;
            if (currentPrincipal != null)
            {
                userContextClaim = currentPrincipal.Claims.FirstOrDefault(c => c.Type == ClaimTypes.NameIdentifier);
            }
            
            // The user header wins over the name-identifier claim.
            if (!string.IsNullOrWhiteSpace(user))
            {
                builder.AppendFormat("{0}-", user);
            }
            else if (userContextClaim != null && !string.IsNullOrWhiteSpace(userContextClaim.Value))
            {
                builder.AppendFormat("{0}-", userContextClaim.Value);
            }
            else
            {
                // Fails instead of building a user-less key, so one user's cached response is
                // never served to another.
                throw new InvalidOperationException(string.Format("No user id during cache key generation: {0} {1}", method, requestUri));
            }
        }
    }
}
