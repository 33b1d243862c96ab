using System.Collections.Generic;
using System.Net;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     The HTTP statuses on which a request is retried.
    /// </summary>
    public class RetryOptions
    {
        /// <summary>
        ///     Classes of HTTP status codes.
        /// </summary>
        public enum StatusCodeRange
        {
            /// <summary>1XX</summary>
            Informational1XX,

            /// <summary>2XX</summary>
            Success2XX,

            /// <summary>3XX</summary>
            Redirection3XX,

            /// <summary>4XX</summary>
            ClientError4XX,

            /// <summary>5XX</summary>
            ServerError5XX
        }

        /// <summary>Gets the status codes to retry on.</summary>
        public ICollection<HttpStatusCode> RetryOnCodes { get; } = new List<HttpStatusCode>();

        /// <summary>Gets the classes of status codes to retry on.</summary>
        public ICollection<StatusCodeRange> RetryOnRanges { get; } = new List<StatusCodeRange>();
    }
}
