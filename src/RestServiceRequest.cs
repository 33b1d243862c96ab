using System.Collections.Generic;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Base class of the REST service requests.
    /// </summary>
    public class RestServiceRequest
    {
        /// <summary>Gets the request's metadata.</summary>
        public RestServiceRequestMetadata Metadata { get; } = new RestServiceRequestMetadata();
    }

    /// <summary>
    ///     Metadata of a REST service request.
    /// </summary>
    public class RestServiceRequestMetadata
    {
        /// <summary>Gets the name/value pairs that are sent as request headers.</summary>
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }
}
