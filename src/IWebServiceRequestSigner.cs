using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Signs a web service request before it is sent.
    /// </summary>
    public interface IWebServiceRequestSigner
    {
        /// <summary>
        ///     Signs the request.
        /// </summary>
        /// <param name="data">Request metadata.</param>
        /// <param name="config">Web service configuration.</param>
        /// <param name="credentials">The credentials.</param>
        Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials);
    }
}
