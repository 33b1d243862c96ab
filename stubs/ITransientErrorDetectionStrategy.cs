// Stand-in for the transient-fault-handling package's detection strategy interface, which no
// registry serves here. It holds only the member that HttpTransientErrorDetectionStrategy implements.
using System;

namespace Microsoft.Practices.TransientFaultHandling
{
    /// <summary>
    ///     Tells whether an exception is transient, so that the call that threw it may be retried.
    /// </summary>
    public interface ITransientErrorDetectionStrategy
    {
        /// <summary>
        ///     Whether the exception is considered transient and thus retriable.
        /// </summary>
        bool IsTransient(Exception ex);
    }
}
