using System.Collections.Generic;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Extensions to HttpRequestHeaders.
    /// </summary>
    public static class HttpRequestHeadersExtensions
    {
        /// <summary>
        /// Add consumer source to header
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <param name="value">The consumer source value to add</param>
        public static void AddConsumerSource(this HttpRequestHeaders headers, string value)
        {
            // HttpRequestHeaders.Add validates the name and value and adds to any existing value
            // rather than replacing it.
            headers.Add("x-ads-consumer-src", value);
        }

        /// <summary>
        ///     Gets the acm related subject.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetAcmRelatedSubjects(this HttpRequestHeaders headers)
        {
            string value;
            // A missing header gives null; a present one gives only its first value.
            if (!headers.TryGetValue("x-ads-acm-relatedsubjects", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the acm namespace.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetAcmNamespace(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-acm-namespace", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the context identity.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetContextIdentity(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-identity", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the context user.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetContextUser(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-user", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the correlation id.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetCorrelationId(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-correlation-id", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the request id.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetRequestId(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-request-id", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the context session.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetContextSession(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-session", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the context tenant.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetContextTenant(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-tenant", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the context job.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetContextJob(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-job", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the context call.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetContextCall(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-ctx-call", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the consumer source.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetConsumerSource(this HttpRequestHeaders headers)
        {
            string value;
            if (!headers.TryGetValue("x-ads-consumer-src", out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        ///     Gets the x forwarded for.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetXForwardedFor(this HttpRequestHeaders headers)
        {
            IEnumerable<string> values;
            if (headers.TryGetValues("X-Forwarded-For", out values))
            {
                return string.Join(",", values);
            }
            return null;
        }

        /// <summary>
        ///     Gets the x forwarded port.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static int GetXForwardedPort(this HttpRequestHeaders headers)
        {
            // -1 means absent, or a value that is not a single number.
            string value;
            int port;
            if (headers.TryGetValue("X-Forwarded-Port", out value) && int.TryParse(value, out port))
            {
                return port;
            }
            return -1;
        }

        /// <summary>
        ///     Gets the x forwarded proto.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <returns></returns>
        public static string GetXForwardedProto(this HttpRequestHeaders headers)
        {
            string value;
            if (headers.TryGetValue("X-Forwarded-Proto", out value))
            {
                return value;
            }
            return null;
        }
    }
}
