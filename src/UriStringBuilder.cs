using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Builds a request URI from an endpoint, path components and query components.
    /// </summary>
    public class UriStringBuilder
    {
        private readonly Uri _endpoint;

        /// <summary>
        ///     Initializes a new instance of the <see cref="UriStringBuilder"/> class.
        /// </summary>
        /// <param name="endpoint">The endpoint; any path it has is kept.</param>
        public UriStringBuilder(Uri endpoint)
        {
            Guard.IsNull(endpoint, "endpoint");

            _endpoint = endpoint;
            PathComponents = new List<string>();
            QueryComponents = new NameValueCollection();
        }

        /// <summary>Gets the unescaped path components added after the endpoint's path.</summary>
        public List<string> PathComponents { get; private set; }

        /// <summary>Gets the unescaped query names and values; a name may repeat.</summary>
        public NameValueCollection QueryComponents { get; private set; }

        /// <summary>
        ///     Splits a path on '/', drops the empty parts and unescapes each.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The path components.</returns>
        public static IList<string> ParsePath(string path)
        {
            return (path ?? string.Empty)
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString)
                .ToList();
        }

        /// <summary>
        ///     Joins the path components with '/'.
        /// </summary>
        /// <param name="components">The path components.</param>
        /// <returns>The path.</returns>
        public static string CombinePathComponents(IList<string> components)
        {
            return string.Join("/", components);
        }

        /// <summary>
        ///     Returns the endpoint with the escaped path components and query.
        /// </summary>
        public Uri ToUri()
        {
            var sb = new StringBuilder(_endpoint.GetLeftPart(UriPartial.Path).TrimEnd('/'));
            foreach (var component in PathComponents)
            {
                sb.Append('/').Append(Uri.EscapeDataString(component));
            }

            var separator = '?';
            foreach (string name in QueryComponents)
            {
                foreach (var value in QueryComponents.GetValues(name))
                {
                    sb.Append(separator).Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(value));
                    separator = '&';
                }
            }

            return new Uri(sb.ToString());
        }
    }
}
