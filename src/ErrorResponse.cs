namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     The error body of a REST service.
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>Gets or sets the id of the request that failed.</summary>
        public string RequestId { get; set; }

        /// <summary>Gets or sets the resource that the request was for.</summary>
        public string Resource { get; set; }
    }
}
