using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Diagnostics;
using Xunit;

// Several tests set process-wide state (ApplicationServices.Context, LogItem.GlobalProperties,
// the current principal), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.Dorvanex.Net.Http.Tests
{
    /// <summary>Keeps the items that it is given.</summary>
    public class RecordingLog : ILog
    {
        /// <summary>
        /// Items stay in the order they were logged.
        /// </summary>
        public List<LogItem> Items { get; } = new List<LogItem>();

        public void Debug(LogItem item)
        {
            Items.Add(item);
        }
    }

    /// <summary>An inner handler that answers each request with the given function.</summary>
    public class AnsweringHandler : HttpMessageHandler
    {
        private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;

        public AnsweringHandler(Func<HttpRequestMessage, HttpResponseMessage> answer)
        {
            _answer = answer;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // An exception from the function is thrown directly out of SendAsync, not returned in
            // a faulted task.
            return Task.FromResult(_answer(request));
        }
    }

    /// <summary>What a local server received.</summary>
    public class ReceivedRequest
    {
        public string Method { get; set; }
        public Uri Url { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public string Body { get; set; }
    }

    /// <summary>An HttpListener on a free loopback port that answers every request with one body.</summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalServer(HttpStatusCode status, string contentType, string body)
        {
            // The prefix is fixed before Start; the accept loop then runs in the background for
            // the server's lifetime.
            Prefix = FreePrefix();
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Once Dispose closes the listener this call throws, which ends the loop.
                        context = await _listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    var headers = new WebHeaderCollection();
                    headers.Add(context.Request.Headers);
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        // Recorded before the reply is written, so by the time a client has its
                        // answer the request is already in Received.
                        Received.Enqueue(new ReceivedRequest
                        {
                            Method = context.Request.HttpMethod,
                            Url = context.Request.Url,
                            Headers = headers,
                            Body = reader.ReadToEnd()
                        });
                    }

                    // Every request gets the same status, content type and body.
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = (int)status;
                    context.Response.ContentType = contentType;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public string Prefix { get; }

        public ConcurrentQueue<ReceivedRequest> Received { get; } = new ConcurrentQueue<ReceivedRequest>();

        /// <summary>A loopback prefix on a port where nothing listens.</summary>
        public static string FreePrefix()
        {
            // Port 0 lets the system choose an unused port, which is read back and released so a
            // listener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
