using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Provides an abstract implementation for marshaling rest service request objects.
    /// </summary>
    /// <typeparam name="TRequest">
    ///     Type of request input.
    /// </typeparam>
    /// <remarks>
    ///     A <c>RestServiceRequestMarshaller</c> is used by a <c>RestWebServiceClient</c>. Recommended access pattern is to
    ///     derive from this
    ///     base class and implement the pseudo extension point such as <c>AddBody</c>. Overrides of other methods are possible
    ///     for
    ///     exotic scenarios. Like base class methods, overrides should always call the super class implementation. Using a
    ///     derived
    ///     marshaller class removes consumer dependency from the concrete implementation of the marshaller.
    /// </remarks>
    public abstract class RestServiceRequestMarshaller<TRequest> : IMarshaller<TRequest, IRequestMetadata>
        where TRequest : RestServiceRequest
    {
        /// <summary>Constructor of <code><see cref="RestServiceRequestMarshaller{TRequest}"></see></code>.</summary>
        protected RestServiceRequestMarshaller()
        {
            // Each marshaller instance owns its own formatter collection, so settings applied here
            // do not affect other instances.
            Formatters = new MediaTypeFormatterCollection();
            Serialization.SetDefaultJsonSerializerSettings(Formatters.JsonFormatter);
        }

        /// <summary>Gets the marshalling formatters.</summary>
        public MediaTypeFormatterCollection Formatters { get; private set; }

        /// <summary>
        ///     Part of <code><see cref="IMarshaller{TRequest, IRequestMetadata}"></see></code> implementation.
        /// </summary>
        /// <param name="input">Request message object instance to be marshaled.</param>
        /// <returns>
        ///     A <c>Task</c> of type <code><see cref="IRequestMetadata"/></code> .
        /// </returns>
        /// <remarks>Typically consumers should not be concerned about calling this method directly.</remarks>
        public virtual Task<IRequestMetadata> MarshalAsync(TRequest input)
        {
            var requestWrapper = new RequestMetadata();
            foreach (var entry in input.Metadata.Data)
            {
                // Headers.Add throws on a duplicate key, so metadata keys must be unique.
                requestWrapper.Headers.Add(entry.Key, entry.Value);
            }

            // The original request is kept so later stages such as AddBody can read it.
            requestWrapper.Request = input;

            // Marshalling here is synchronous and wrapped in a completed Task to fit the async
            // interface.
            return Task.FromResult((IRequestMetadata)requestWrapper);
        }
    }
}
