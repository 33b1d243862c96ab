// Stand-in for the OAuth 2.0 token service (a sign-in service, which is not rebuilt here): an
// HttpListener that answers client-credentials requests for one client id and secret with a new
// random bearer token, and any other pair with 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Stubs
{
    /// <summary>
    ///     A local token service for one client.
    /// </summary>
    public sealed class TokenServiceStandIn : IDisposable
    {
        private const string TokenPath = "/authentication/v1/authenticate";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly int _lifetimeSeconds;
        private int _issuedTokens;

        /// <summary>
        ///     Starts listening on the prefix, such as http://127.0.0.1:5000/.
        /// </summary>
        public TokenServiceStandIn(string prefix, string clientId, string clientSecret, int lifetimeSeconds)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _lifetimeSeconds = lifetimeSeconds;

            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>The number of tokens issued.</summary>
        public int IssuedTokens
        {
            get { return Volatile.Read(ref _issuedTokens); }
        }

        /// <summary>Stops listening.</summary>
        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                body = reader.ReadToEnd();
            }

            var form = body.Split('&')
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .ToLookup(pair => Decode(pair[0]), pair => Decode(pair[1]));

            object answer;
            if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != TokenPath)
            {
                context.Response.StatusCode = 404;
                answer = Error("Not found.", "404");
            }
            else if (form["grant_type"].FirstOrDefault() == "client_credentials" &&
                     form["client_id"].FirstOrDefault() == _clientId &&
                     form["client_secret"].FirstOrDefault() == _clientSecret)
            {
                Interlocked.Increment(ref _issuedTokens);
                answer = new Dictionary<string, object>
                {
                    { "token_type", "Bearer" },
                    { "expires_in", _lifetimeSeconds },
                    { "access_token", Guid.NewGuid().ToString("N") }
                };
            }
            else
            {
                context.Response.StatusCode = 401;
                answer = Error("The client id or secret is not valid.", "AUTH-001");
            }

            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static Dictionary<string, object> Error(string message, string code)
        {
            return new Dictionary<string, object>
            {
                { "developerMessage", message },
                { "userMessage", message },
                { "errorCode", code },
                { "more info", TokenPath }
            };
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
