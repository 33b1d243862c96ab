/*
 * Extension methods that store and read per-request values in HttpRequestMessage.Properties under
 * fixed keys: an execution context and a request name, both read by the diagnostic handler. There
 * is also a helper that builds 201 Created responses. The getters return null when the key is
 * absent or holds a value of another type.
 */
namespace Autodesk.Dorvanex.Net.Http
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;

    public static class HttpRequestMessageExtensions
    {
        private const string HttpContextProperty = "MS_HttpContext";
        private const string HttpRequestNameProperty = "X_ADS_RequestName";
        private const string HttpExecutionContextProperty = "X_ADS_ExecutionContext";

        /// <summary>
        /// Sets Location on the 201 response that CreateResponse builds around the serialized
        /// value.
        /// </summary>
        public static HttpResponseMessage CreateCreatedResponse<T>( this HttpRequestMessage request, T value, Uri location )
        {
            var response = request.CreateResponse( HttpStatusCode.Created, value );
            response.Headers.Location = location;
            return response;
        } 

        public static IExecutionContext GetExecutionContext(this HttpRequestMessage request)
        {
            IExecutionContext result = null;

            object target;
            if (request.Properties.TryGetValue( HttpExecutionContextProperty, out target ))
            {
                result = target as IExecutionContext;
            }

            return result;
        }

        public static string GetRequestName( this HttpRequestMessage request )
        {
            string result = null;

            object target;
            if (request.Properties.TryGetValue( HttpRequestNameProperty, out target ))
            {
                result = target as string;
            }

            return result;
        }

        /// <summary>
        /// A null context is rejected; calling again replaces the one stored earlier.
        /// </summary>
        public static void SetExecutionContext( this HttpRequestMessage request, IExecutionContext context )
        {
            Guard.IsNull( context, "IExecutionContext" );

            request.Properties[ HttpExecutionContextProperty ] = context;
        }

        /// <summary>
        /// The name is not checked, so a null or blank value is stored and GetMetricsName then
        /// falls back to the method alone.
        /// </summary>
        public static void SetRequestName( this HttpRequestMessage request, string name )
        {
            request.Properties[ HttpRequestNameProperty ] = name;
        }
    }
}
