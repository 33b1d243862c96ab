/*
 * Mutable description of an outgoing request that HttpRequestMarshaller reads: method, endpoint,
 * path segments, query parameters, headers and content. RequestUri is rebuilt on every read from
 * the endpoint, the stored path components and all query values, so changes to any of them show up
 * at once. Parameters maps each key to a set, which yields one query component per distinct value.
 */
namespace Autodesk.Dorvanex.Net.Http
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    
    public class RequestMetadata : IRequestMetadata
    {
        private IList<string> _path = new List<string>();

        public RequestMetadata()
        {
            this.Headers = new Dictionary<string, string>();
            this.ContentHeaders = new Dictionary<string, string>();
            this.Parameters = new Dictionary<string, HashSet<string>>();
        }

        public HttpContent Content
        {
            get;
            set;
        }

        public Uri Endpoint
        {
            get;
            set;
        }

        public IDictionary<string, string> Headers
        {
            get;
            private set;
        }

        public IDictionary<string, string> ContentHeaders
        {
            get;
            private set;
        }

        public HttpMethod Method
        {
            get;
            set;
        }

        public IDictionary<string, HashSet<string>> Parameters
        {
            get;
            private set;
        }

        /// <summary>
        /// Setting Path clears the old component list and then swaps in a newly parsed one, so a
        /// list obtained earlier from PathComponents ends up empty and detached.
        /// </summary>
        public string Path
        {
            get
            {
                return UriStringBuilder.CombinePathComponents( this._path );
            }
            set
            {
                this._path.Clear();
                this._path = UriStringBuilder.ParsePath( value );
            }
        }

        /// <summary>
        /// Returns the live list, so adding to it changes Path and RequestUri.
        /// </summary>
        public IList<string> PathComponents
        {
            get
            {
                return this._path;
            }
        }

        public Uri RequestUri
        {
            get
            {
                return GetCompleteUri();       
            }
        }

        public RestServiceRequest Request
        {
            get;
            set;
        }

        private Uri GetCompleteUri()
        {
            // A new builder is created on each call, so no state carries over between reads.
            UriStringBuilder builder = new UriStringBuilder( this.Endpoint );

            builder.PathComponents.AddRange( this._path );

            // Keys whose set is null are skipped, and an empty set adds no components either.
            foreach (var kvp in this.Parameters.Where( kvp => kvp.Value != null ))
            {
                foreach (var value in kvp.Value)
                {
                    builder.QueryComponents.Add( kvp.Key, value );
                }
            }

            return builder.ToUri();
        }
    }
}
