using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Extensions to LogItem.
    /// </summary>
    public static class LogItemHttpExtensions
    {
        /// <summary>
        ///     The address of the metadata service that SetOriginServer asks for the host name.
        /// </summary>
        public static string OriginServerMetadataUrl { get; set; } = "http://169.254.169.254/latest/meta-data/local-hostname";

        /// <summary>
        ///     Logs HTTP request information.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="request">The request message.</param>
        public static void Http(this LogItem item, HttpRequestMessage request)
        {
            // The facet is marked as included first, so the HTTP fields set below are tied to this
            // item's facet.
            item.AddIncludedFacet(HttpFacet.FacetName);

            var headers = request.Headers;

            // Copy generic facet headers.
            HeaderNames.CopyFacetHeaders(headers, item);

            // Copy HTTP request information.
            item.SetHttpMethod(request.Method);
            // The remote IP is taken from X-Forwarded-For, not the socket, so it is null when no
            // proxy set the header.
            item.SetHttpRemoteIp(headers.GetXForwardedFor());
            item.SetHttpRequestHeaders(headers);
            // When there is no content, or no Content-Length, the length is recorded as 0 rather
            // than left unset.
            item.SetHttpRequestLength(request.Content?.Headers?.ContentLength ?? 0);
            item.SetHttpUserAgent(request.Headers.UserAgent.ToString());
            item.SetHttpUrl(request.RequestUri);
            item.SetHttpVersion(request.Version);
        }

        /// <summary>
        ///     Logs HTTP response information.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="response">The response message.</param>
        public static void Http(this LogItem item, HttpResponseMessage response)
        {
            item.AddIncludedFacet(HttpFacet.FacetName);

            // NOTE: Overwrite the status with the (more detailed) HTTP reason phrase.
            item.SetStatus(response.ReasonPhrase, overwrite: true);
            // Stored as the numeric code text, such as "404", by SetHttpResponseCode.
            item.SetHttpResponseCode(response.StatusCode);
            item.SetHttpResponseHeaders(response.Headers);
        }

        /// <summary>
        ///     Sets the HTTP response content.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The value.</param>
        public static void SetHttpResponseContent(this LogItem item, object value)
        {
            item.Properties[HttpFacet.ResponseContent] = value;
        }

        /// <summary>
        ///     Sets the form parameters.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The value.</param>
        public static void SetHttpFormParameters(this LogItem item, IDictionary<string, string> value)
        {
            item.Properties[HttpFacet.FormParams] = ToFormParametersString(value);
        }

        /// <summary>
        ///     Sets the HTTP method.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The value.</param>
        public static void SetHttpMethod(this LogItem item, HttpMethod value)
        {
            item.Properties[HttpFacet.Method] = value.ToString();
        }

        /// <summary>
        ///     Sets the HTTP method.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The value.</param>
        public static void SetHttpMethod(this LogItem item, string value)
        {
            item.Properties[HttpFacet.Method] = value;
        }

        /// <summary>
        ///     Sets the remote ip.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The value.</param>
        public static void SetHttpRemoteIp(this LogItem item, string value)
        {
            item.Properties[HttpFacet.RemoteIp] = value;
        }

        /// <summary>
        ///     Sets the HTTP request header.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The value.</param>
        /// <remarks>Assumes header key starts with <c>x-ads-</c></remarks>
        public static void SetHttpRequestHeaders(this LogItem item, HttpHeaders value)
        {
            // The default prefix keeps only "x-ads-" headers; pass an empty or whitespace prefix
            // to log every header.
            SetHttpRequestHeaders(item, value, "x-ads-");
        }

        /// <summary>
        ///     Sets the HTTP request headers.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The headers.</param>
        /// <param name="headerPrefix">Only headers starting with this prefix are included in the http_request_headers.property.</param>
        public static void SetHttpRequestHeaders(this LogItem item, HttpHeaders value, string headerPrefix)
        {
            item.Properties[HttpFacet.RequestHeaders] = ToHeadersString(value, headerPrefix);
        }

        /// <summary>
        ///     Sets the HTTP request headers.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The headers as key-value pairs.</param>
        /// <remarks>Assumes header key starts with <c>x-ads-</c></remarks>
        public static void SetHttpRequestHeaders(this LogItem item, IDictionary<string, string> value)
        {
            SetHttpRequestHeaders(item, value, "x-ads-");
        }

        /// <summary>
        ///     Sets the HTTP request headers.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The headers as key-value pairs.</param>
        /// <param name="headerPrefix">Only headers starting with this prefix are included in the http_request_headers.property.</param>
        public static void SetHttpRequestHeaders(this LogItem item, IDictionary<string, string> value, string headerPrefix)
        {
            item.Properties[HttpFacet.RequestHeaders] = ToHeadersString(value, headerPrefix);
        }

        /// <summary>
        ///     Sets the HTTP request length.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The length.</param>
        public static void SetHttpRequestLength(this LogItem item, long value)
        {
            item.Properties[HttpFacet.RequestLength] = value;
        }

        /// <summary>
        ///     Sets the HTTP response code.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The response code.</param>
        public static void SetHttpResponseCode(this LogItem item, HttpStatusCode value)
        {
            // The int cast records "404" rather than the enum name "NotFound".
            item.Properties[HttpFacet.ResponseCode] = ((int) value).ToString();
        }

        /// <summary>
        /// Sets the HTTP response headers.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The headers.</param>
        /// <remarks>Assumes header key starts with <c>x-ads-</c></remarks>
        public static void SetHttpResponseHeaders(this LogItem item, HttpHeaders value)
        {
            SetHttpResponseHeaders(item, value, "x-ads-");
        }

        /// <summary>
        ///     Sets the HTTP request headers.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The headers.</param>
        /// <param name="headerPrefix">Only headers starting with this prefix are included in the http_request_headers.property.</param>
        public static void SetHttpResponseHeaders(this LogItem item, HttpHeaders value, string headerPrefix)
        {
            item.Properties[HttpFacet.ResponseHeaders] = ToHeadersString(value, headerPrefix);
        }

        /// <summary>
        /// Sets the HTTP response headers.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The headers as key-value pairs.</param>
        /// <remarks>Assumes header key starts with <c>x-ads-</c></remarks>
        public static void SetHttpResponseHeaders(this LogItem item, IDictionary<string, string> value)
        {
            SetHttpResponseHeaders(item, value, "x-ads-");
        }

        /// <summary>
        ///     Sets the HTTP response headers.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The headers as key-value pairs.</param>
        /// <param name="headerPrefix">Only headers starting with this prefix are included in the http_response_headers.property.</param>
        public static void SetHttpResponseHeaders(this LogItem item, IDictionary<string, string> value, string headerPrefix)
        {
            item.Properties[HttpFacet.ResponseHeaders] = ToHeadersString(value, headerPrefix);
        }

        /// <summary>
        ///     Sets the user agent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The user agent.</param>
        public static void SetHttpUserAgent(this LogItem item, string value)
        {
            item.Properties[HttpFacet.UserAgent] = value;
        }

        /// <summary>
        ///     Sets the URL.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The URL.</param>
        public static void SetHttpUrl(this LogItem item, Uri value)
        {
            item.Properties[HttpFacet.Url] = value.ToString();
        }

        /// <summary>
        ///     Sets the HTTP version.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="value">The version.</param>
        public static void SetHttpVersion(this LogItem item, Version value)
        {
            item.Properties[HttpFacet.Version] = value.ToString();
        }

        /// <summary>
        /// Set the origin_server global property.
        /// If servers are running in ec2, the correct server name is fetched through the aws meta-data service.
        /// </summary>
        /// <param name="item">The item.</param>
        public static void SetOriginServer(this LogItem item)
        {
            string originServer;
            try
            {
                var req = WebRequest.Create(OriginServerMetadataUrl);
                // The short timeout keeps startup delay to about one second when no metadata
                // service answers.
                req.Timeout = 1000;
                using (var response = req.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    originServer = reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // Any failure, including a timeout, falls back to the machine's DNS host name.
                originServer = Dns.GetHostName();
            }
            // This is stored in GlobalProperties, so every later log item carries it, and each
            // call overwrites it.
            LogItem.GlobalProperties["origin_server"] = originServer;
        }

        /// <summary>
        /// Pairs are joined with "&amp;" inside braces, for example "{a=1&amp;b=2}"; a null
        /// dictionary throws.
        /// </summary>
        private static string ToFormParametersString(IDictionary<string, string> value)
        {
            var sb = new StringBuilder();
            sb.Append("{");
            var list = new List<string>();
            foreach (var parameter in value)
            {
                list.Add($"{parameter.Key}={parameter.Value}");
            }
            sb.Append(string.Join("&", list));
            sb.Append("}");
            return sb.ToString();
        }

        private static string ToHeadersString(HttpHeaders headers, string headerPrefix)
        {
            IDictionary<string, string> kvpHeaders = null;

            if (headers != null)
            {
                // Multiple values for one header are joined with ";", for example
                // "Accept=text/html;application/json".
                kvpHeaders = headers.ToDictionary(h => h.Key, h => string.Join(";", h.Value));
            }

            return ToHeadersString(kvpHeaders, headerPrefix);
        }

        private static string ToHeadersString(IDictionary<string, string> headers, string headerPrefix)
        {
            IEnumerable<string> list = null;

            if (headers != null)
            {
                if (!string.IsNullOrWhiteSpace(headerPrefix))
                {
                    // StartsWith is case-sensitive and culture-based, so "X-ADS-Foo" does not
                    // match the prefix "x-ads-".
                    list = headers.Where(header => header.Key.StartsWith(headerPrefix))
                        .Select(header => $"{header.Key}={header.Value}");
                }
                else
                {
                    list = headers.Select(header => $"{header.Key}={header.Value}");
                }
            }

            return BuildHeaderString(list);
        }

        /// <summary>
        /// A null list still yields "{}", so a header property is always set to a braced string.
        /// </summary>
        private static string BuildHeaderString(IEnumerable<string> list)
        {
            var sb = new StringBuilder();
            sb.Append("{");
            if (list != null)
            {
                sb.Append(string.Join(",", list));
            }
            sb.Append("}");
            return sb.ToString();
        }
    }
}
