using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     The parts of a REST request before it becomes an HTTP request message.
    /// </summary>
    public interface IRequestMetadata
    {
        /// <summary>Gets or sets the body.</summary>
        HttpContent Content { get; set; }

        /// <summary>Gets or sets the service endpoint that the path is added to.</summary>
        Uri Endpoint { get; set; }

        /// <summary>Gets the request headers.</summary>
        IDictionary<string, string> Headers { get; }

        /// <summary>Gets the content headers, applied when there is content.</summary>
        IDictionary<string, string> ContentHeaders { get; }

        /// <summary>Gets or sets the HTTP method.</summary>
        HttpMethod Method { get; set; }

        /// <summary>Gets the query parameters.</summary>
        IDictionary<string, HashSet<string>> Parameters { get; }

        /// <summary>Gets or sets the path below the endpoint.</summary>
        string Path { get; set; }

        /// <summary>Gets the path components.</summary>
        IList<string> PathComponents { get; }

        /// <summary>Gets the complete request URI.</summary>
        Uri RequestUri { get; }

        /// <summary>Gets or sets the request that was marshaled.</summary>
        RestServiceRequest Request { get; set; }
    }
}
