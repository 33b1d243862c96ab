using System;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     The settings of a web service client.
    /// </summary>
    public interface IWebServiceClientConfig
    {
        /// <summary>Gets the service endpoint.</summary>
        Uri Endpoint { get; }
    }
}
