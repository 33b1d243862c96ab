using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Stubs;
using Xunit;

namespace Autodesk.Dorvanex.Net.Http.Tests
{
    public class NoteRequest : RestServiceRequest
    {
        public string Text { get; set; }
    }

    public class NoteRequestMarshaller : RestServiceRequestMarshaller<NoteRequest>
    {
        /// <summary>
        /// The base call runs first so the metadata data becomes headers; the override then sets
        /// method, path, query, body and content type.
        /// </summary>
        public override async Task<IRequestMetadata> MarshalAsync(NoteRequest input)
        {
            var metadata = await base.MarshalAsync(input).ConfigureAwait(false);
            metadata.Method = HttpMethod.Put;
            // The space in the path exercises escaping.
            metadata.Path = "notes/first note";
            metadata.Parameters["lang"] = new HashSet<string> { "en" };
            metadata.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(input.Text));
            // Content-Type goes through ContentHeaders, since it belongs to the content rather
            // than the request.
            metadata.ContentHeaders["Content-Type"] = "text/plain";
            return metadata;
        }
    }

    public class RestWebServiceClientTests
    {
        [Fact]
        public async Task SendsTheMarshaledRequestAndReturnsTheMarshaledResponse()
        {
            using (var server = new LocalServer(HttpStatusCode.OK, "text/plain", "stored"))
            {
                // The endpoint ends in api/, so the path is appended beneath it.
                var client = new RestWebServiceClient(new Uri(server.Prefix + "api/"), new HttpClientHandler());
                var request = new NoteRequest { Text = "hello" };
                request.Metadata.Data["x-ads-ctx-tenant"] = "t1";

                var response = await client.SendAsync(request, new NoteRequestMarshaller(), new ItemResponseMarshaller());

                Assert.Equal("stored", response.Body);
                // The server records each request before answering, so it is already queued here.
                Assert.True(server.Received.TryDequeue(out var received));
                Assert.Equal("PUT", received.Method);
                Assert.Equal(server.Prefix + "api/notes/first%20note?lang=en", received.Url.AbsoluteUri);
                // The test never sets a request id; the client adds one, and it must parse as a
                // GUID.
                Assert.True(Guid.TryParse(received.Headers["x-ads-request-id"], out _));
                Assert.Equal("t1", received.Headers["x-ads-ctx-tenant"]);
                Assert.Equal("text/plain", received.Headers["Content-Type"]);
                Assert.Equal("hello", received.Body);
                // Without a signer no Authorization header is sent.
                Assert.Null(received.Headers["Authorization"]);
            }
        }

        [Fact]
        public async Task SignerAddsTheAuthorizationHeader()
        {
            var tokenPrefix = LocalServer.FreePrefix();
            using (var tokens = new TokenServiceStandIn(tokenPrefix, "client", "secret", 3600))
            using (var server = new LocalServer(HttpStatusCode.OK, "text/plain", "stored"))
            {
                var client = new RestWebServiceClient(new Uri(server.Prefix), new HttpClientHandler())
                {
                    Signer = new OAuth2RequestSigner(tokenPrefix),
                    Credentials = new FixedCredentials("client", "secret")
                };

                await client.SendAsync(new NoteRequest { Text = "hello" }, new NoteRequestMarshaller(), new ItemResponseMarshaller());

                Assert.True(server.Received.TryDequeue(out var received));
                Assert.Matches("^Bearer [0-9a-f]{32}$", received.Headers["Authorization"]);
                // One request, one token fetched.
                Assert.Equal(1, tokens.IssuedTokens);
            }
        }
    }
}
