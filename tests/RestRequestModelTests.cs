/*
 * Checks the REST request model: how RequestMetadata builds its URI, how cache keys are formed and
 * which user they take, and how the marshallers move data between requests, metadata and
 * responses. It also checks which failures the retry strategy treats as transient.
 * ItemResponseMarshaller reads the body as text and is reused by the client tests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Xunit;

namespace Autodesk.Dorvanex.Net.Http.Tests
{
    public class ItemRequest : RestServiceRequest
    {
    }

    public class ItemResponse : RestServiceResponse
    {
        public string Body { get; set; }
    }

    public class ItemRequestMarshaller : RestServiceRequestMarshaller<ItemRequest>
    {
    }

    public class ItemResponseMarshaller : RestServiceResponseMarshaller<ItemResponse>
    {
        /// <summary>
        /// Fills Body from the content as text; for the 404 with a parsed error body below, Body
        /// stays null.
        /// </summary>
        protected override async Task MarshalAsync(ItemResponse output, HttpResponseMessage input)
        {
            output.Body = await input.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }

    public class RestRequestModelTests
    {
        [Fact]
        public void RequestUriKeepsTheEndpointPathAndEscapesPathAndQuery()
        {
            // The endpoint keeps its api/v1 path even though Path starts with '/', and the
            // trailing slash of Path is dropped.
            var metadata = new RequestMetadata { Endpoint = new Uri("http://service.test/api/v1/"), Path = "/items/a b/" };
            // Each value in the set becomes a repeated query parameter.
            metadata.Parameters["tag"] = new HashSet<string> { "x", "y&z" };

            // The space in the path becomes %20 and the & inside a value becomes %26.
            Assert.Equal("http://service.test/api/v1/items/a%20b?tag=x&tag=y%26z", metadata.RequestUri.AbsoluteUri);
            // Components are the unescaped segments, without empty ones from the leading and
            // trailing slashes.
            Assert.Equal(new[] { "items", "a b" }, metadata.PathComponents);
        }

        [Fact]
        public void CacheKeysCarryMethodUriAcceptAndUser()
        {
            var generator = new RestServiceRequestKeyGenerator();
            var request = new HttpRequestMessage(HttpMethod.Get, "http://service.test/items");
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // Method, absolute URI and Accept type joined with '-'.
            Assert.Equal("GET-http://service.test/items-application/json", generator.GenerateKey(request));

            var previous = Thread.CurrentPrincipal;
            try
            {
                Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity());
                // An identity without claims gives no user, so no per-user key can be built.
                Assert.Throws<InvalidOperationException>(() => generator.GeneratePerUserKey(request));

                // The NameIdentifier claim is used when no context header is present.
                Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "claimed") }));
                Assert.Equal("claimed-GET-http://service.test/items-application/json", generator.GeneratePerUserKey(request));

                // x-ads-ctx-identity takes precedence over the claim, and x-ads-ctx-user below
                // takes precedence over both.
                request.Headers.Add("x-ads-ctx-identity", "identity");
                Assert.Equal("identity-GET-http://service.test/items-application/json", generator.GeneratePerUserKey(request));

                request.Headers.Add("x-ads-ctx-user", "user");
                Assert.Equal("user-GET-http://service.test/items-application/json", generator.GeneratePerUserKey(request));
            }
            finally
            {
                Thread.CurrentPrincipal = previous;
            }

            // The metadata overload has no Accept part, so its key ends at the URI.
            var metadata = new RequestMetadata { Endpoint = new Uri("http://service.test/"), Method = HttpMethod.Get, Path = "items" };
            metadata.Headers["x-ads-ctx-user"] = "user";
            Assert.Equal("user-GET-http://service.test/items", generator.GeneratePerUserKey(metadata));
        }

        [Fact]
        public async Task RequestMarshallerCopiesMetadataIntoHeaders()
        {
            var request = new ItemRequest();
            // Entries in the metadata data come out as request headers, and the metadata points
            // back to the original request.
            request.Metadata.Data["x-ads-ctx-tenant"] = "t1";

            var metadata = await new ItemRequestMarshaller().MarshalAsync(request);

            Assert.Equal("t1", metadata.Headers["x-ads-ctx-tenant"]);
            Assert.Same(request, metadata.Request);
        }

        [Fact]
        public async Task ResponseMarshallerReadsSuccessesAndErrors()
        {
            var marshaller = new ItemResponseMarshaller();

            var success = await marshaller.MarshalAsync(Response(HttpStatusCode.OK, "text/plain", "hello", null));
            Assert.Equal("hello", success.Body);
            Assert.Null(success.Error);

            var context = new ServiceExecutionContext();
            // A 404 JSON body with requestId and resource is parsed into Error, and that same
            // Error object is stored on the context's log item as the response content.
            var error = await marshaller.MarshalAsync(Response(HttpStatusCode.NotFound, "application/json", "{\"requestId\":\"r1\",\"resource\":\"/items/1\"}", context));
            Assert.Null(error.Body);
            Assert.Equal("r1", error.Error.RequestId);
            Assert.Equal("/items/1", error.Error.Resource);
            Assert.Same(error.Error, context.GetLogItem().Properties[HttpFacet.ResponseContent]);

            context = new ServiceExecutionContext();
            // A JSON body without those fields gives no Error, and its raw text is logged instead.
            var other = await marshaller.MarshalAsync(Response(HttpStatusCode.BadRequest, "application/json", "{\"message\":\"bad\"}", context));
            Assert.Null(other.Error);
            Assert.Equal("{\"message\":\"bad\"}", context.GetLogItem().Properties[HttpFacet.ResponseContent]);

            context = new ServiceExecutionContext();
            // A non-JSON media type is not parsed even when the text looks like an error body, and
            // nothing is logged.
            var html = await marshaller.MarshalAsync(Response(HttpStatusCode.NotFound, "text/html", "{\"requestId\":\"r1\",\"resource\":\"/\"}", context));
            Assert.Null(html.Error);
            Assert.False(context.GetLogItem().Properties.ContainsKey(HttpFacet.ResponseContent));
        }

        [Fact]
        public void TransientErrorsFollowTheRetryOptions()
        {
            var options = new RetryOptions();
            // 409 is listed by code and 503 falls in the 5XX range; 404 is in neither.
            options.RetryOnCodes.Add(HttpStatusCode.Conflict);
            options.RetryOnRanges.Add(RetryOptions.StatusCodeRange.ServerError5XX);
            var strategy = new HttpTransientErrorDetectionStrategy(options);

            Assert.True(strategy.IsTransient(new HttpResponseException(HttpStatusCode.Conflict)));
            Assert.True(strategy.IsTransient(new HttpResponseException(HttpStatusCode.ServiceUnavailable)));
            Assert.False(strategy.IsTransient(new HttpResponseException(HttpStatusCode.NotFound)));
            // A failed connection, HttpRequestException, counts as transient; other exception
            // types do not.
            Assert.True(strategy.IsTransient(new HttpRequestException("connection refused")));
            Assert.False(strategy.IsTransient(new InvalidOperationException()));
        }

        private static HttpResponseMessage Response(HttpStatusCode status, string mediaType, string body, IExecutionContext context)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://service.test/items/1");
            // The marshaller finds the context through the response's request, so a context is
            // attached only when a test reads the logged item.
            if (context != null)
            {
                request.SetExecutionContext(context);
            }

            return new HttpResponseMessage(status)
            {
                RequestMessage = request,
                Content = new StringContent(body, Encoding.UTF8, mediaType)
            };
        }
    }
}
