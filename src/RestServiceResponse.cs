namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Base class of the REST service responses.
    /// </summary>
    public class RestServiceResponse
    {
        /// <summary>Gets or sets the error that the service sent, if any.</summary>
        public ErrorResponse Error { get; set; }
    }
}
