/*
 * Exception carrying an optional HTTP status code; the message is either the status name alone or
 * the status name prefixed to a given message. Constructors without a status leave StatusCode at
 * the enum default of 0, which matches no named HttpStatusCode member. The protected constructor
 * supports serialization.
 */
namespace Autodesk.Dorvanex.Net.Http
{
    using System;
    using System.Net;
    using System.Runtime.Serialization;

    [Serializable]
    public class HttpRequestStatusException : Exception
    {
        public HttpRequestStatusException()
        {            
        }

        /// <summary>
        /// Enum ToString yields the member name, so HttpStatusCode.NotFound gives the message
        /// NotFound.
        /// </summary>
        public HttpRequestStatusException( HttpStatusCode statusCode ) 
            : base( statusCode.ToString() )
        {
            this.StatusCode = statusCode;
        }                                              

        public HttpRequestStatusException( string message ) 
            : base( message )
        {
        }

        /// <summary>
        /// Produces a message such as Forbidden: quota exceeded for status 403.
        /// </summary>
        public HttpRequestStatusException( HttpStatusCode statusCode, string message ) 
            : base( string.Format( "{0}: {1}", statusCode, message ) )
        {
            this.StatusCode = statusCode;
        }

        public HttpRequestStatusException( string message, Exception innerException ) 
            : base( message, innerException )
        {
        }

        public HttpRequestStatusException( HttpStatusCode statusCode, string message, Exception innerException ) 
            : base( string.Format( "{0}: {1}", statusCode, message ), innerException )
        {
            this.StatusCode = statusCode;
        }

        protected HttpRequestStatusException( SerializationInfo info, StreamingContext context ) 
            : base( info, context )
        {
        }

        public HttpStatusCode StatusCode { get; set; }

    }
}
