/*
 * Turns request metadata into a new HttpRequestMessage with the method and full URI, an
 * x-ads-request-id header carrying the id given at construction, then each metadata header.
 * Content and its content headers are copied only when content is present. The work is synchronous
 * and is returned as an already completed task.
 */
namespace Autodesk.Dorvanex.Net.Http
{
    using System.Net.Http;
    using System.Threading.Tasks;

    class HttpRequestMarshaller : IMarshaller<IRequestMetadata, HttpRequestMessage>
    {
        public HttpRequestMarshaller( object requestId )
        {
            this.RequestId = requestId;
        }

        public object RequestId 
        {
            get; 
            private set;
        }

        public Task<HttpRequestMessage> MarshalAsync( IRequestMetadata input )
        {
            HttpRequestMessage request = new HttpRequestMessage();
            request.Method = input.Method;
            request.RequestUri = input.RequestUri;
            // Added before the caller's headers; Headers.Add throws for content header names, so
            // those must be supplied through ContentHeaders.
            request.Headers.Add( "x-ads-request-id", this.RequestId.ToString() );

            foreach (var kvp in input.Headers)
            {
                request.Headers.Add( kvp.Key, kvp.Value );
            }

            // Without content, any ContentHeaders entries are ignored.
            if (input.Content != null)
            {
                request.Content = input.Content;

                foreach (var kvp in input.ContentHeaders)
                {
                    request.Content.Headers.Add( kvp.Key, kvp.Value );
                }
            }

            

            return Task.FromResult( request );
        }
    }
}
