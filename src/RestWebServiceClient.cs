using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Makes typed REST calls: marshals a request, signs it, sends it through the handler and
    ///     marshals the response.
    /// </summary>
    public class RestWebServiceClient : IWebServiceClientConfig
    {
        private readonly HttpClient _client;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RestWebServiceClient"/> class.
        /// </summary>
        /// <param name="endpoint">The service endpoint.</param>
        /// <param name="handler">The caller's pipeline, such as an HttpDiagnosticHandler over an HttpClientHandler.</param>
        public RestWebServiceClient(Uri endpoint, HttpMessageHandler handler)
        {
            Guard.IsNull(endpoint, "endpoint");
            Guard.IsNull(handler, "handler");

            Endpoint = endpoint;
            _client = new HttpClient(handler);
        }

        /// <summary>Gets the service endpoint.</summary>
        public Uri Endpoint { get; private set; }

        /// <summary>Gets or sets the signer; requests are not signed when it is null.</summary>
        public IWebServiceRequestSigner Signer { get; set; }

        /// <summary>Gets or sets the credentials handed to the signer.</summary>
        public FixedCredentials Credentials { get; set; }

        /// <summary>
        ///     Sends the request and returns what the response marshaller makes of the response.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="requestMarshaller">Turns the request into request metadata.</param>
        /// <param name="responseMarshaller">Turns the HTTP response into the response.</param>
        /// <param name="context">The execution context put on the request, if any.</param>
        public async Task<TResponse> SendAsync<TRequest, TResponse>(
            TRequest request,
            RestServiceRequestMarshaller<TRequest> requestMarshaller,
            RestServiceResponseMarshaller<TResponse> responseMarshaller,
            IExecutionContext context = null)
            where TRequest : RestServiceRequest
            where TResponse : RestServiceResponse
        {
            Guard.IsNull(request, "request");
            Guard.IsNull(requestMarshaller, "requestMarshaller");
            Guard.IsNull(responseMarshaller, "responseMarshaller");

            var metadata = await requestMarshaller.MarshalAsync(request).ConfigureAwait(false);
            metadata.Endpoint = Endpoint;

            if (Signer != null)
            {
                await Signer.SignAsync(metadata, this, Credentials).ConfigureAwait(false);
            }

            using (var message = await new HttpRequestMarshaller(Guid.NewGuid()).MarshalAsync(metadata).ConfigureAwait(false))
            {
                if (context != null)
                {
                    message.SetExecutionContext(context);
                }

                using (var response = await _client.SendAsync(message).ConfigureAwait(false))
                {
                    return await responseMarshaller.MarshalAsync(response).ConfigureAwait(false);
                }
            }
        }
    }
}
