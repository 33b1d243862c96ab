using System;
using System.Collections.Generic;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     A class containing constants for HTTP-related log fields.
    /// </summary>
    public static class HttpFacet
    {
        /// <summary>
        /// This array initialiser uses const fields, so their values are fixed at compile time and
        /// declaration order does not matter.
        /// </summary>
        private static readonly string[] _requiredFields = { Method, RemoteIp, ResponseCode, Url, Version };

        /// <summary>The list of required fields for this facet</summary>
        public static IEnumerable<string> RequiredFields
        {
            // Returns the array itself, so a caller that casts it back to string[] can change its
            // contents.
            get { return _requiredFields; }
        }

        /// <summary>The standard name of the <see cref="LogFacet"/> for HTTP related log metadata.</summary>
        public const string FacetName = "http";

        /// <summary>Name of HTTP form parameters log field.</summary>
        public const string FormParams = "http_form_params";

        /// <summary>Name of HTTP method log field.</summary>
        public const string Method = "http_method";

        /// <summary>Name of HTTP remote IP log field.</summary>
        public const string RemoteIp = "http_remoteip";

        /// <summary>Name of HTTP request header log field.</summary>
        public const string RequestHeaders = "http_request_headers";

        /// <summary>Name of HTTP request length log field.</summary>
        public const string RequestLength = "http_request_len";

        /// <summary>Name of HTTP response code log field.</summary>
        public const string ResponseCode = "http_response_code";

        /// <summary>Name of HTTP response header log field.</summary>
        public const string ResponseHeaders = "http_response_headers";

        /// <summary>Name of HTTP user agent log field.</summary>
        public const string UserAgent = "http_user_agent";

        /// <summary>Name of HTTP URL log field.</summary>
        public const string Url = "http_url";

        /// <summary>Name of HTTP version log field.</summary>
        public const string Version = "http_version";

        /// <summary>Name of HTTP response content log field.</summary>
        public const string ResponseContent = "http_response_content";
    }
}
