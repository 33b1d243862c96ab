using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Extensions to HttpHeaders.
    /// </summary>
    public static class HttpHeadersExtensions
    {
        /// <summary>
        ///     Try to get value.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool TryGetValue(this HttpHeaders headers, string name, out string value)
        {
            // Only the first value of a multi-valued header is returned.
            value = null;
            IEnumerable<string> v;
            var found = headers.TryGetValues(name, out v);
            if (found)
            {
                value = v.FirstOrDefault();
            }
            return found;
        }
        
        /// <summary>
        ///     Try to get value.
        /// </summary>
        /// <typeparam name="T">value type</typeparam>
        /// <param name="headers">The headers.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool TryGetValue<T>(this HttpHeaders headers, string name, out T value)
        {
            value = default(T);
            string str;
            var found = headers.TryGetValue(name, out str);
            if (found && str != null)
            {
                // Convert.ChangeType throws when the text cannot be converted, for example "abc"
                // to int. When the header is present but holds no value, the result is true with
                // value left as default(T).
                value = (T)Convert.ChangeType(str, typeof(T));
            }
            return found;
        }
    }
}
