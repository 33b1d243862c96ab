using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Turns an input into an output.
    /// </summary>
    /// <typeparam name="TInput">Type of the input.</typeparam>
    /// <typeparam name="TOutput">Type of the output.</typeparam>
    public interface IMarshaller<TInput, TOutput>
    {
        /// <summary>
        ///     Marshals the input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The output.</returns>
        Task<TOutput> MarshalAsync(TInput input);
    }
}
