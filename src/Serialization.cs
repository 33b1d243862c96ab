using System.Net.Http.Formatting;
using Newtonsoft.Json.Serialization;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     The library's JSON settings.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        ///     Sets camelCase property names, as the services' JSON has them, on the formatter.
        /// </summary>
        /// <param name="formatter">The formatter.</param>
        public static void SetDefaultJsonSerializerSettings(JsonMediaTypeFormatter formatter)
        {
            Guard.IsNull(formatter, "formatter");

            formatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }
    }
}
