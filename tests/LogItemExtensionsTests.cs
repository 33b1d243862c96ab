/*
 * Checks the LogItem extensions that turn HTTP messages, header and form dictionaries and Web API
 * exception contexts into log properties. It also checks the metrics extensions that build counter
 * and timing names. Each test compares the exact strings and keys produced.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ExceptionHandling;
using Autodesk.Dorvanex.Diagnostics;
using Xunit;

namespace Autodesk.Dorvanex.Net.Http.Tests
{
    public class LogItemExtensionsTests
    {
        [Fact]
        public void HttpRecordsRequestAndResponseFields()
        {
            // Five bytes of content, recorded as a long request length.
            var request = new HttpRequestMessage(HttpMethod.Post, "http://service.test/items")
            {
                Content = new ByteArrayContent(new byte[] { 1, 2, 3, 4, 5 })
            };
            // Two X-Forwarded-For values, recorded as one comma-joined remote address.
            request.Headers.Add("X-Forwarded-For", "203.0.113.5");
            request.Headers.Add("X-Forwarded-For", "198.51.100.7");
            request.Headers.Add("x-ads-ctx-user", "u1");
            request.Headers.Add("Accept", "text/plain");
            var response = new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = "No such item" };
            var item = new LogItem();

            item.Http(request);
            item.Http(response);

            Assert.Equal("POST", item.Properties[HttpFacet.Method]);
            Assert.Equal("203.0.113.5,198.51.100.7", item.Properties[HttpFacet.RemoteIp]);
            Assert.Equal(5L, item.Properties[HttpFacet.RequestLength]);
            // From the request, only x-ads-ctx-user is kept in the header list, Accept is left
            // out, and the value is also stored under its own name.
            Assert.Equal("{x-ads-ctx-user=u1}", item.Properties[HttpFacet.RequestHeaders]);
            Assert.Equal("u1", item.Properties["x-ads-ctx-user"]);
            // The numeric code is kept as a string, while the reason phrase goes under status.
            Assert.Equal("404", item.Properties[HttpFacet.ResponseCode]);
            Assert.Equal("No such item", item.Properties["status"]);

            // Passed as a dictionary with an empty second argument, every entry is written in
            // order, Accept included, replacing the earlier value.
            item.SetHttpRequestHeaders(new Dictionary<string, string> { { "x-ads-a", "1" }, { "Accept", "text/plain" } }, "");
            Assert.Equal("{x-ads-a=1,Accept=text/plain}", item.Properties[HttpFacet.RequestHeaders]);

            item.SetHttpFormParameters(new Dictionary<string, string> { { "a", "1" }, { "b", "2" } });
            // Form pairs are joined with & inside braces.
            Assert.Equal("{a=1&b=2}", item.Properties[HttpFacet.FormParams]);
        }

        [Fact]
        public void SetErrorContextNamesTheCatchBlockAndActionArguments()
        {
            var catchBlock = new ExceptionContextCatchBlock("HttpServer", true, false);
            var actionContext = new HttpActionContext { ControllerContext = new HttpControllerContext { Request = new HttpRequestMessage() } };
            actionContext.ActionArguments["id"] = 5;
            var item = new LogItem();

            // The catch block name is paired with the action arguments in braces.
            item.SetErrorContext(new ExceptionLoggerContext(new ExceptionContext(new Exception(), catchBlock, actionContext)));
            Assert.Equal("{HttpServer:{id=5}}", item.Properties["error_context"]);

            // Without an action context the arguments show as _, and the entry is appended to the
            // earlier value.
            item.SetErrorContext(new ExceptionLoggerContext(new ExceptionContext(new Exception(), catchBlock, new HttpRequestMessage())));
            Assert.Equal("{HttpServer:{id=5}}{HttpServer:_}", item.Properties["error_context"]);

            // A null context leaves the property as it was.
            item.SetErrorContext((ExceptionLoggerContext)null);
            Assert.Equal("{HttpServer:{id=5}}{HttpServer:_}", item.Properties["error_context"]);
        }

        [Fact]
        public void MetricsNamesJoinTheirParts()
        {
            var metrics = new InMemoryMetricsLog();

            // String and enum overloads build the same shape of name, but an enum status is
            // written by name, NotFound, not 404.
            metrics.Count("svc", "Users.Get", "GET", "200");
            metrics.Count("svc", "Users.Get", HttpMethod.Get, HttpStatusCode.NotFound);
            metrics.Time("svc", "Users.Get", "GET", "200", 7);
            metrics.Time("svc", "Users.Get", HttpMethod.Get, HttpStatusCode.NotFound, 9);
#pragma warning disable 618
            metrics.CountError("svc", HttpMethod.Get);
            metrics.CountRequest("svc", "Users");
            metrics.CountStatusCode("svc", HttpMethod.Get, HttpStatusCode.NotFound);
            metrics.TimeDuration("svc", "Users", 3);
            metrics.TimeDuration("svc", HttpMethod.Get, HttpStatusCode.OK, 4);
#pragma warning restore 618

            // Sorted so the check does not depend on dictionary order.
            Assert.Equal(
                new[] { "svc.GET.error", "svc.GET.sc_NotFound", "svc.Users.Get.GET.200", "svc.Users.Get.GET.NotFound", "svc.Users.requests" },
                new SortedSet<string>(metrics.Counts.Keys));
            Assert.Equal(7, metrics.Timings["svc.Users.Get.GET.200"]);
            Assert.Equal(9, metrics.Timings["svc.Users.Get.GET.NotFound"]);
            Assert.Equal(3, metrics.Timings["svc.Users.duration"]);
            // The method-and-status timing prefixes the status name with sc_ and ends in duration.
            Assert.Equal(4, metrics.Timings["svc.GET.sc_OK.duration"]);
        }
    }
}
