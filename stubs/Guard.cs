// Stand-in for the core library's argument checks (Guard) and exception factory (Exceptions),
// holding only the members that the library calls.
using System;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     Argument checks that throw when an argument is missing.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        ///     Throws an <see cref="ArgumentNullException"/> when the value is null.
        /// </summary>
        public static void IsNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        ///     Throws an <see cref="ArgumentException"/> when the value is null, empty or white space.
        /// </summary>
        public static void IsNullOrWhiteSpace(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The value cannot be null, empty or white space.", name);
            }
        }
    }

    /// <summary>
    ///     Creates the exceptions that the library throws.
    /// </summary>
    public static class Exceptions
    {
        /// <summary>
        ///     Returns an <see cref="ArgumentException"/> for the named parameter.
        /// </summary>
        public static ArgumentException Argument(string name)
        {
            return new ArgumentException("The value is not valid.", name);
        }
    }
}
