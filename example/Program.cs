// One short example: sends a GET for a path through a RestWebServiceClient over an
// HttpDiagnosticHandler and prints the body that the response marshaller read, or the ErrorResponse.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Net.Http;

namespace Example
{
    /// <summary>A request for a path.</summary>
    public class PathRequest : RestServiceRequest
    {
        /// <summary>Gets or sets the path.</summary>
        public string Path { get; set; }
    }

    /// <summary>A response that holds the body as text.</summary>
    public class TextResponse : RestServiceResponse
    {
        /// <summary>Gets or sets the body.</summary>
        public string Body { get; set; }
    }

    /// <summary>Marshals a path request into a GET.</summary>
    public class PathRequestMarshaller : RestServiceRequestMarshaller<PathRequest>
    {
        /// <inheritdoc/>
        public override async Task<IRequestMetadata> MarshalAsync(PathRequest input)
        {
            var metadata = await base.MarshalAsync(input).ConfigureAwait(false);
            metadata.Method = HttpMethod.Get;
            metadata.Path = input.Path;
            return metadata;
        }
    }

    /// <summary>Reads the body as text.</summary>
    public class TextResponseMarshaller : RestServiceResponseMarshaller<TextResponse>
    {
        /// <inheritdoc/>
        protected override async Task MarshalAsync(TextResponse output, HttpResponseMessage input)
        {
            output.Body = await input.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }

    /// <summary>The example's entry point.</summary>
    public static class Program
    {
        /// <summary>Usage: Example.exe &lt;endpoint&gt; &lt;path&gt;</summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe <endpoint> <path>");
                return 2;
            }

            var handler = new HttpDiagnosticHandler("example") { InnerHandler = new HttpClientHandler() };
            var client = new RestWebServiceClient(new Uri(args[0]), handler);
            var response = client.SendAsync(new PathRequest { Path = args[1] }, new PathRequestMarshaller(), new TextResponseMarshaller())
                .GetAwaiter().GetResult();

            if (response.Error != null)
            {
                Console.WriteLine($"error: requestId={response.Error.RequestId} resource={response.Error.Resource}");
                return 1;
            }

            Console.WriteLine(response.Body);
            return 0;
        }
    }
}
