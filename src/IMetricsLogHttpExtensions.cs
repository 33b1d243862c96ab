using System;
using System.Net;
using System.Net.Http;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Extensions to IMetrics log.
    /// </summary>
    public static class IMetricsLogHttpExtensions
    {
        /// <summary>
        ///     Counts the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="operation">Name of the operation.</param>
        /// <param name="method">The HTTP method.</param>
        /// <param name="status">The HTTP status.</param>
        public static void Count(this IMetricsLog item, string serviceName, string operation, string method, string status)
        {
            // The metric name is the four parts joined with dots, for example
            // "Users.GetUser.GET.200"; a null part becomes an empty segment, giving
            // "Users..GET.200".
            item.Count(string.Join(".", new[] { serviceName, operation, method, status }), 1);
        }

        /// <summary>
        ///     Counts the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="operation">Name of the operation.</param>
        /// <param name="method">The HTTP method.</param>
        /// <param name="status">The HTTP status.</param>
        public static void Count(this IMetricsLog item, string serviceName, string operation, HttpMethod method, HttpStatusCode status)
        {
            // The object overload formats HttpMethod through ToString, giving "GET", and formats
            // HttpStatusCode by enum name, giving "OK" rather than "200". This yields names like
            // "Users.GetUser.GET.OK", which do not match the string overload's "200".
            item.Count(string.Join(".", new object[] { serviceName, operation, method, status }), 1);
        }

        /// <summary>
        ///     Times the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="operation">Name of the operation.</param>
        /// <param name="method">The HTTP method.</param>
        /// <param name="status">The HTTP status.</param>
        /// <param name="ms">The ms.</param>
        public static void Time(this IMetricsLog item, string serviceName, string operation, string method, string status, long ms)
        {
            // The timer name follows the same dotted pattern as Count, so a count and a timing for
            // one call share the same name under different metric types.
            item.Timer(string.Join(".", new[] { serviceName, operation, method, status }), ms);
        }

        /// <summary>
        ///     Times the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="operation">Name of the operation.</param>
        /// <param name="method">The HTTP method.</param>
        /// <param name="status">The HTTP status.</param>
        /// <param name="ms">The ms.</param>
        public static void Time(this IMetricsLog item, string serviceName, string operation, HttpMethod method, HttpStatusCode status, long ms)
        {
            // As in the object Count overload, the status appears by its enum name, such as
            // "NotFound", and not by its number.
            item.Timer(string.Join(".", new object[] { serviceName, operation, method, status }), ms);
        }

        /// <summary>
        ///     Counts the error.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="method">The method.</param>
        [Obsolete("Please use the Count method instead.")]
        public static void CountError(this IMetricsLog item, string serviceName, HttpMethod method)
        {
            // This older scheme puts a fixed suffix after the method, such as "Users.GET.error",
            // and has no operation segment.
            item.Count($"{serviceName}.{method}.error", 1);
        }

        /// <summary>
        ///     Counts the request.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="method">The method.</param>
        [Obsolete("Please use the Count method instead.")]
        public static void CountRequest(this IMetricsLog item, string serviceName, HttpMethod method)
        {
            item.Count($"{serviceName}.{method}.requests", 1);
        }

        /// <summary>
        ///     Counts the status code.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="method">The method.</param>
        /// <param name="statusCode">The status code.</param>
        [Obsolete("Please use the Count method instead.")]
        public static void CountStatusCode(this IMetricsLog item, string serviceName, HttpMethod method, HttpStatusCode statusCode)
        {
            // The status is written by enum name after an "sc_" prefix, for example
            // "Users.GET.sc_NotFound".
            item.Count($"{serviceName}.{method}.sc_{statusCode}", 1);
        }

        /// <summary>
        ///     Times the duration.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="method">The method.</param>
        /// <param name="ms">The ms.</param>
        [Obsolete("Please use the Time method instead.")]
        public static void TimeDuration(this IMetricsLog item, string serviceName, HttpMethod method, long ms)
        {
            item.Timer($"{serviceName}.{method}.duration", ms);
        }

        /// <summary>
        ///     Times the duration.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="method">The method.</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="ms">The ms.</param>
        [Obsolete("Please use the Time method instead.")]
        public static void TimeDuration(this IMetricsLog item, string serviceName, HttpMethod method, HttpStatusCode statusCode, long ms)
        {
            // The ".duration" suffix follows the status segment, for example
            // "Users.GET.sc_OK.duration".
            item.Timer($"{serviceName}.{method}.sc_{statusCode}.duration", ms);
        }

        /// <summary>
        ///     Counts the error.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="requestName">Name of the request.</param>
        [Obsolete("Please use the Count method instead.")]
        public static void CountError(this IMetricsLog item, string serviceName, string requestName)
        {
            // This is the same scheme as the HttpMethod overload, with the request name in the
            // method's place.
            item.Count($"{serviceName}.{requestName}.error", 1);
        }

        /// <summary>
        ///     Counts the request.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="requestName">Name of the reques.</param>
        [Obsolete("Please use the Count method instead.")]
        public static void CountRequest(this IMetricsLog item, string serviceName, string requestName)
        {
            item.Count($"{serviceName}.{requestName}.requests", 1);
        }

        /// <summary>
        ///     Counts the status code.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="requestName">Name of the requets.</param>
        /// <param name="statusCode">The status code.</param>
        [Obsolete("Please use the Count method instead.")]
        public static void CountStatusCode(this IMetricsLog item, string serviceName, string requestName, HttpStatusCode statusCode)
        {
            item.Count($"{serviceName}.{requestName}.sc_{statusCode}", 1);
        }

        /// <summary>
        ///     Times the duration.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="requestName">Name of the request.</param>
        /// <param name="ms">The ms.</param>
        [Obsolete("Please use the Time method instead.")]
        public static void TimeDuration(this IMetricsLog item, string serviceName, string requestName, long ms)
        {
            item.Timer($"{serviceName}.{requestName}.duration", ms);
        }

        /// <summary>
        ///     Times the duration.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="requestName">Name of the reqest</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="ms">The ms.</param>
        [Obsolete("Please use the Time method instead.")]
        public static void TimeDuration(this IMetricsLog item, string serviceName, string requestName, HttpStatusCode statusCode, long ms)
        {
            // This produces "{service}.{request}.sc_{status}.duration", for example
            // "Users.GetUser.sc_OK.duration".
            item.Timer($"{serviceName}.{requestName}.sc_{statusCode}.duration", ms);
        }
    }
}
