namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     A client id and secret.
    /// </summary>
    public class FixedCredentials
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="FixedCredentials"/> class.
        /// </summary>
        /// <param name="accessKey">The client id.</param>
        /// <param name="secretKey">The client secret.</param>
        public FixedCredentials(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }

        /// <summary>Gets the client id.</summary>
        public string AccessKey { get; private set; }

        /// <summary>Gets the client secret.</summary>
        public string SecretKey { get; private set; }
    }
}
