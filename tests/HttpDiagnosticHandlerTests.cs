/*
 * Checks HttpDiagnosticHandler on both sides of a call: as a client handler whose inner handler is
 * an AnsweringHandler, and as a Web API message handler in front of an in-memory HttpServer. Each
 * test reads the RecordingLog and InMemoryMetricsLog that the execution context was built with.
 * From them it checks the single log item and the metric keys it expects. Outgoing requests carry
 * their context through SetExecutionContext, while the incoming test places it in
 * ApplicationServices.Context and restores the previous one afterwards.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Autodesk.Dorvanex.Diagnostics;
using Xunit;

namespace Autodesk.Dorvanex.Net.Http.Tests
{
    /// <summary>
    /// Target of the route in the incoming test: GET api/widgets/7 binds id to 7, and the string
    /// result comes back serialized as JSON, quotes included.
    /// </summary>
    public class WidgetsController : ApiController
    {
        public string Get(int id)
        {
            return "widget " + id;
        }
    }

    public class HttpDiagnosticHandlerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these start empty in every test.
        /// </summary>
        private readonly RecordingLog _log = new RecordingLog();
        private readonly InMemoryMetricsLog _metrics = new InMemoryMetricsLog();

        [Fact]
        public async Task OutgoingRequestIsLoggedAndMeasured()
        {
            var context = new ServiceExecutionContext(_log, _metrics);
            var request = Request(context);
            request.SetRequestName("Users");

            // The answer function stands in for the remote service, so no network is used.
            var response = await Send(new HttpDiagnosticHandler("svc"), request, r => new HttpResponseMessage(HttpStatusCode.OK));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var item = Assert.Single(_log.Items);
            // The logged item is the context's own log item, the same instance.
            Assert.Same(context.GetLogItem(), item);
            Assert.Equal("GET", item.Properties[HttpFacet.Method]);
            Assert.Equal("http://service.test/users/1", item.Properties[HttpFacet.Url]);
            Assert.Equal("200", item.Properties[HttpFacet.ResponseCode]);
            // Only the type is checked, since the elapsed time varies.
            Assert.IsType<long>(item.Properties["duration"]);
            Assert.Equal("svc", item.Properties["source_service"]);
            // The key begins with the handler's service name and the request name set above, and
            // ends in the status name OK.
            Assert.Equal(1, _metrics.Counts["svc.Users.GET.GET.OK"]);
            Assert.True(_metrics.Timings.ContainsKey("svc.Users.GET.GET.OK"));
        }

        [Fact]
        public async Task IncomingRequestIsNamedByControllerAndAction()
        {
            var previous = ApplicationServices.Context;
            // A request sent through HttpClient to HttpServer has no context attached, so one is
            // put in the static ApplicationServices.Context; finally puts the old one back for
            // later tests.
            ApplicationServices.Context = new ServiceExecutionContext(_log, _metrics);
            try
            {
                var config = new HttpConfiguration();
                config.Routes.MapHttpRoute("default", "api/{controller}/{id}");
                config.MessageHandlers.Add(new HttpDiagnosticHandler("svc"));
                using (var server = new HttpServer(config))
                using (var client = new HttpClient(server))
                {
                    var response = await client.GetAsync("http://service.test/api/widgets/7");

                    Assert.Equal("\"widget 7\"", await response.Content.ReadAsStringAsync());
                }

                Assert.Single(_log.Items);
                // With no request name set, the key uses the routed controller and action, Widgets
                // and Get.
                Assert.Equal(1, _metrics.Counts["svc.Widgets.Get.GET.OK"]);
            }
            finally
            {
                ApplicationServices.Context = previous;
            }
        }

        [Fact]
        public async Task FilterFailureAndLoggerChoice()
        {
            // A filter returning true makes the handler skip logging and metrics for that request.
            var filtered = new HttpDiagnosticHandler("svc") { DiagnosticsFilter = r => true };
            await Send(filtered, Request(new ServiceExecutionContext(_log, _metrics)), r => new HttpResponseMessage(HttpStatusCode.OK));
            Assert.Empty(_log.Items);
            Assert.Empty(_metrics.Counts);

            var context = new ServiceExecutionContext(_log, _metrics);
            var error = await Assert.ThrowsAsync<InvalidOperationException>(
                () => Send(new HttpDiagnosticHandler("svc"), Request(context), r => throw new InvalidOperationException("down")));
            Assert.Equal("down", error.Message);
            Assert.Same(context.GetLogItem(), Assert.Single(_log.Items));
            Assert.Equal(typeof(InvalidOperationException).FullName, context.GetLogItem().Properties["error_type"]);
            Assert.Equal("down", context.GetLogItem().Properties["error_message"]);
            Assert.Empty(_metrics.Counts);

            var own = new RecordingLog();
            // A log passed to the constructor receives the item in place of the context's log;
            // _log still holds only the item from the failing call above.
            await Send(new HttpDiagnosticHandler("svc", own), Request(new ServiceExecutionContext(_log, _metrics)), r => new HttpResponseMessage(HttpStatusCode.OK));
            Assert.Single(own.Items);
            Assert.Single(_log.Items);
        }

        /// <summary>
        /// Every request is a GET to the same URL and carries the given context.
        /// </summary>
        private static HttpRequestMessage Request(IExecutionContext context)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://service.test/users/1");
            request.SetExecutionContext(context);
            return request;
        }

        private static Task<HttpResponseMessage> Send(HttpDiagnosticHandler handler, HttpRequestMessage request, Func<HttpRequestMessage, HttpResponseMessage> answer)
        {
            // Set before the first send, since a DelegatingHandler does not allow its inner
            // handler to change once it has started.
            handler.InnerHandler = new AnsweringHandler(answer);
            return new HttpMessageInvoker(handler).SendAsync(request, CancellationToken.None);
        }
    }
}
