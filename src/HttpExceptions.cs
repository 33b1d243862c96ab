/*
 * Builds HttpResponseException instances for common error statuses, so a Web API action can throw
 * one and the framework returns the wrapped response. Each helper delegates to
 * CreateHttpResponseException with its status code. That method creates the response from the
 * request and replaces the reason phrase only when a non-blank reason is given. The helpers return
 * Exception so callers can write throw HttpExceptions.NotFound(request).
 */
namespace Autodesk.Dorvanex.Net.Http
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;    

    public static class HttpExceptions
    {
        public static Exception BadRequest( HttpRequestMessage request, string reason = null )
        {
            return CreateHttpResponseException( request, HttpStatusCode.BadRequest, reason );
        }

        /// <summary>
        /// Unlike the other helpers, reason has no default and must be passed, though a null or
        /// blank value still keeps the default phrase.
        /// </summary>
        public static Exception Forbidden( HttpRequestMessage request, string reason)
        {           
            return CreateHttpResponseException( request, HttpStatusCode.Forbidden, reason );
        }

        /// <summary>
        /// Returns an exception representing an HTTP 500 response containing the specified error information.
        /// </summary>
        /// <param name="request">The request to associate the response with.</param>
        /// <param name="reason">The optional reason for the internal server error.</param>
        /// <returns>An exception representing the error information</returns>
        public static Exception InternalServerError( HttpRequestMessage request, string reason = null)
        {
            return CreateHttpResponseException( request, HttpStatusCode.InternalServerError, reason );
        }

        public static Exception NotFound( HttpRequestMessage request, string reason = null )
        {
            return CreateHttpResponseException( request, HttpStatusCode.NotFound, reason );
        }

        public static Exception Unauthorized( HttpRequestMessage request, string reason = null )
        {
            return CreateHttpResponseException( request, HttpStatusCode.Unauthorized, reason );
        }

        public static Exception UnsupportedMediaType( HttpRequestMessage request, string reason = null )
        {
            return CreateHttpResponseException( request, HttpStatusCode.UnsupportedMediaType, reason );
        }

        /// <summary>
        /// The response is created from the request itself; a blank reason keeps the status code's
        /// standard phrase, such as Not Found for 404.
        /// </summary>
        public static HttpResponseException CreateHttpResponseException( HttpRequestMessage request, HttpStatusCode statusCode, string reason = null )
        {
            var response = request.CreateResponse( statusCode );
            
            if( !string.IsNullOrWhiteSpace( reason ) )
            {
                response.ReasonPhrase = reason;
            }
            
            return new HttpResponseException( response );
        }
    }
}
