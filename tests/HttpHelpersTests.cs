/*
 * Drives the small HTTP helpers directly. Header getters are tried against an empty and a filled
 * header set, and token validation and replacement are checked on valid and invalid strings. The
 * error-exception and created-response builders are also covered. The last test checks that the
 * rolling statistics collector only shows a result after a later computation over its full window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Web.Http;
using Xunit;

namespace Autodesk.Dorvanex.Net.Http.Tests
{
    public class HttpHelpersTests
    {
        [Fact]
        public void HeaderGettersReadTheirHeaders()
        {
            // Header name to getter; each getter should return that header's value, or null when
            // it is absent.
            var getters = new Dictionary<string, Func<HttpRequestHeaders, string>>
            {
                { "x-ads-acm-relatedsubjects", h => h.GetAcmRelatedSubjects() },
                { "x-ads-acm-namespace", h => h.GetAcmNamespace() },
                { "x-ads-ctx-identity", h => h.GetContextIdentity() },
                { "x-ads-ctx-user", h => h.GetContextUser() },
                { "x-ads-correlation-id", h => h.GetCorrelationId() },
                { "x-ads-request-id", h => h.GetRequestId() },
                { "x-ads-ctx-session", h => h.GetContextSession() },
                { "x-ads-ctx-tenant", h => h.GetContextTenant() },
                { "x-ads-ctx-job", h => h.GetContextJob() },
                { "x-ads-ctx-call", h => h.GetContextCall() },
                { "X-Forwarded-Proto", h => h.GetXForwardedProto() }
            };
            var empty = new HttpRequestMessage().Headers;
            var full = new HttpRequestMessage().Headers;
            foreach (var name in getters.Keys)
            {
                // Each header gets a value naming it, so a getter that reads the wrong header
                // fails below.
                full.Add(name, "value of " + name);
            }

            foreach (var getter in getters)
            {
                Assert.Null(getter.Value(empty));
                Assert.Equal("value of " + getter.Key, getter.Value(full));
            }

            full.Add("X-Forwarded-For", new[] { "203.0.113.5", "198.51.100.7" });
            full.Add("X-Forwarded-Port", "8443");
            full.AddConsumerSource("batch");
            // The two forwarded addresses are joined with a comma and no space.
            Assert.Equal("203.0.113.5,198.51.100.7", full.GetXForwardedFor());
            Assert.Null(empty.GetXForwardedFor());
            // The port is parsed to an int; -1 comes back when the header is absent, and also when
            // it holds a comma list, as the next case shows.
            Assert.Equal(8443, full.GetXForwardedPort());
            Assert.Equal(-1, empty.GetXForwardedPort());
            var chained = new HttpRequestMessage().Headers;
            chained.Add("X-Forwarded-Port", "443, 8443");
            Assert.Equal(-1, chained.GetXForwardedPort());
            Assert.Equal("batch", full.GetConsumerSource());
        }

        [Fact]
        public void HttpCharactersCheckAndReplaceTokens()
        {
            // Underscore and '!' count as token characters; a space and a non-ASCII letter do not.
            Assert.True(HttpCharacters.IsValid("x-ads-ctx_user!"));
            Assert.False(HttpCharacters.IsValid("a b"));
            Assert.False(HttpCharacters.IsValid("caf\u00e9"));
            // Each invalid character is replaced one for one: space, '/' and the accented letter
            // all become '_', giving a_b_c_d.
            Assert.Equal("a_b_c_d", HttpCharacters.ReplaceInvalidTokens("a b/c\u00e9d", '_'));

            // Empty or null input throws ArgumentException, as does a replacement character that
            // is itself invalid, ':' here.
            Assert.Throws<ArgumentException>(() => HttpCharacters.IsValid(""));
            Assert.Throws<ArgumentException>(() => HttpCharacters.ReplaceInvalidTokens(null, '_'));
            Assert.Throws<ArgumentException>(() => HttpCharacters.ReplaceInvalidTokens("a", ':'));
        }

        [Fact]
        public void HttpExceptionsCarryStatusAndReason()
        {
            var notFound = Assert.IsType<HttpResponseException>(HttpExceptions.NotFound(new HttpRequestMessage(), "No such item"));
            Assert.Equal(HttpStatusCode.NotFound, notFound.Response.StatusCode);
            Assert.Equal("No such item", notFound.Response.ReasonPhrase);

            // A blank reason falls back to the status name as the reason phrase.
            var forbidden = Assert.IsType<HttpResponseException>(HttpExceptions.Forbidden(new HttpRequestMessage(), " "));
            Assert.Equal(HttpStatusCode.Forbidden, forbidden.Response.StatusCode);
            Assert.Equal("Forbidden", forbidden.Response.ReasonPhrase);
        }

        [Fact]
        public void CreatedResponseHasLocationAndValue()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://service.test/items");
            // Creating object content for the response needs a configuration on the request to
            // find its formatters.
            request.SetConfiguration(new HttpConfiguration());
            var location = new Uri("http://service.test/items/7");

            var response = request.CreateCreatedResponse("item 7", location);

            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            Assert.Equal(location, response.Headers.Location);
            Assert.Equal("item 7", ((ObjectContent)response.Content).Value);
        }

        [Fact]
        public void RollingCollectorComputesFromAFullWindow()
        {
            var calls = new List<int>();
            // Three slices of 20 ms; the computation records how many slices it got and sums the
            // items in them.
            using (var collector = new RollingStatisticsCollector<List<int>, int>(3, TimeSpan.FromMilliseconds(20), slices =>
            {
                calls.Add(slices.Count());
                return slices.Sum(slice => slice.Count);
            }))
            {
                collector.PerformOnCurrent(slice => slice.Add(1));
                collector.PerformOnCurrent(slice => slice.Add(1));
                // PerformOnCurrent only changes the current slice; Value is not updated until the
                // collector next computes.
                Assert.Equal(0, collector.Value);

                // Waits up to five seconds for a computation that sees both additions.
                SpinWait.SpinUntil(() => collector.Value == 2, TimeSpan.FromSeconds(5));

                Assert.Equal(2, collector.Value);
                // Copied to an array first, since computations may still append to the list; each
                // one received all three slices.
                Assert.All(calls.ToArray(), count => Assert.Equal(3, count));
                // A null action is rejected.
                Assert.Throws<ArgumentNullException>(() => collector.PerformOnCurrent(null));
            }
        }
    }
}
