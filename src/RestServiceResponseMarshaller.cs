using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    /// A base http marshaller that is for a given type of out Rest Service Response object.
    /// </summary>
    /// <typeparam name="TOutput"> out Rest service response type.</typeparam>
    public abstract class RestServiceResponseMarshaller<TOutput> : IMarshaller<HttpResponseMessage, TOutput>
        where TOutput : RestServiceResponse
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RestServiceResponseMarshaller{T}" /> class.
        /// </summary>
        protected RestServiceResponseMarshaller()
        {
            // Each marshaller gets its own formatter collection, so changing the JSON settings
            // here touches only this instance; error bodies are read with these same settings.
            Formatters = new MediaTypeFormatterCollection();
            Serialization.SetDefaultJsonSerializerSettings(Formatters.JsonFormatter);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the media type formatters.
        /// </summary>
        /// <value>The media type formatters.</value>
        public MediaTypeFormatterCollection Formatters { get; private set; }

        #endregion

        #region Public Methods


        /// <summary>
        /// A non-success status never throws here. The caller gets a fresh TOutput whose Error is
        /// set only when the body looked like an ErrorResponse.
        /// </summary>
        public virtual async Task<TOutput> MarshalAsync(HttpResponseMessage input)
        {
            // TOutput needs a public parameterless constructor, or this throws at run time.
            TOutput response = Activator.CreateInstance<TOutput>();

            if (input.IsSuccessStatusCode)
            {
                // The derived MarshalAsync fills the body only on success; the diagnostics hook is
                // skipped for successful replies.
                await MarshalAsync(response, input).ConfigureAwait(false);

                return response;
            }

            // Error parsing runs before diagnostics so an override of LogDiagnostics can already
            // see response.Error.
            await SerializeErrorResponseAsync(input, response).ConfigureAwait(false);
            
            try
            {
                // RequestMessage can be null on a hand-built response, so a null context may reach
                // LogDiagnostics.
                LogDiagnostics(input.RequestMessage?.GetExecutionContext(), input);
            }
            catch
            {
                // eat this -- logging diag should not ever cause a failure
            }

            return response;
        }

        #endregion

        #region Protected Virtual/Abstract Methods

        /// <summary>
        /// Derived classes should override this method to log diagnostics
        /// </summary>
        /// <param name="context">The execution context.</param>
        /// <param name="response">The response message.</param>
        protected virtual void LogDiagnostics(IExecutionContext context, HttpResponseMessage response)
        {
        }

        /// <summary>
        /// Derived classes should override this method to marshal out the response.
        /// </summary>
        /// <param name="output">The service response message.</param>
        /// <param name="input">original http response message.</param>
        /// <returns></returns>
        protected abstract Task MarshalAsync(TOutput output, HttpResponseMessage input);

        /// <summary>
        /// Derived classes can override this method to modify how errors are deserialized.
        /// </summary>
        /// <param name="input">The input message.</param>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        protected virtual async Task SerializeErrorResponseAsync(HttpResponseMessage input, TOutput response)
        {
            // This repeats the caller's check because derived classes may call this method
            // directly.
            if (input.IsSuccessStatusCode)
            {
                // Do nothing if the call was successful
                return;
            }

            MediaTypeHeaderValue contentType = input?.Content?.Headers?.ContentType;
            if (contentType == null)
            {
                // Cannot deserialize if there is no content type
                return;
            }

            // Only exact media types match; a type such as "application/problem+json" is skipped.
            // text/plain is accepted because some services send JSON under that type.
            if (contentType.MediaType != "application/json" &&
                contentType.MediaType != "text/json" &&
                contentType.MediaType != "text/plain")
            {
                // It's not a content type that we can deserialize
                return;
            }

            // Get the string data of the http content
            string data = await input.Content.ReadAsStringAsync().ConfigureAwait(false);
            // An empty or whitespace body leaves Error null and returns before the finally block,
            // so nothing is written to the log item.
            if (string.IsNullOrWhiteSpace(data))
            {
                return;
            }

            try
            {
                // See if the data looks like an ErrorResponse
                JObject possibleErrorObject = JObject.Parse(data);
                // Both "requestId" and "resource" must be present, in any letter case, before the
                // body counts as an ErrorResponse; other JSON stays as the raw string.
                if ((possibleErrorObject.GetValue("requestId", StringComparison.OrdinalIgnoreCase) != null) &&
                    (possibleErrorObject.GetValue("resource", StringComparison.OrdinalIgnoreCase) != null))
                {
                    // Now attempt to deserialize into an "ErrorResponse" object
                    response.Error = new ErrorResponse();
                    // If populating fails partway, Error keeps the partly filled object, and the
                    // log below records that object, not the raw text.
                    JsonConvert.PopulateObject(data, response.Error, Formatters.JsonFormatter.SerializerSettings);
                }
            }
            catch
            {
                // When we attempt to deserialize into an ErrorResponse, we should swallow any exceptions.
                // We still want the ability to return the original http response to the caller.
            }
            finally
            {
                // If our call fails, we still want to attempt to capture information that would
                // possibly assist the caller in troubleshooting the issue which means we need to capture
                // the response for the diagnostic logic.  By catching any exceptions from the deserialization,
                // we've preserved the ability for the caller to interrogate the response and resolve the problem
                // on their own.
                LogItem logItemForRequest = input.RequestMessage.GetExecutionContext()?.GetLogItem();
                // Only non-empty JSON or text bodies reach this block; every earlier return skips
                // the log.
                if (logItemForRequest != null)
                {
                    // The deserialized data looks like an ErrorResponse, so store the ErrorResponse
                    if (response.Error != null)
                    {
                        // The log item gets either the typed error or the raw body, never both.
                        logItemForRequest.SetHttpResponseContent(response.Error);
                    }
                    else
                    {
                        // Otherwise store the raw string data
                        logItemForRequest.SetHttpResponseContent(data);
                    }
                }
            }
        }

        #endregion
    }
}
