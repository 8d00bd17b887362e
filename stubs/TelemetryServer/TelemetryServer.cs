// Stand-in for the product's installation-telemetry HTTP server (https://telemetry*.example), for tests
// and examples only: an HttpListener on http://127.0.0.1:<free port>/ that records the path and
// User-Agent of each request it receives and answers GETs with StatusCode (200 unless changed),
// anything else with 405. It is used in-process: Start() it, send requests to BaseUri, read Requests.

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TelemetryServerStub
{
    /// <summary>
    /// One request the server received
    /// </summary>
    public class ReceivedRequest
    {
        public string Method { get; }

        /// <summary>
        /// The URL path, e.g. /v2/dsa/install/1.2.3.4/success
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The User-Agent header; null when the request had none
        /// </summary>
        public string UserAgent { get; }

        public ReceivedRequest(string method, string path, string userAgent)
        {
            Method = method;
            Path = path;
            UserAgent = userAgent;
        }

        public override string ToString()
        {
            return $"{Method} {Path} [{UserAgent}]";
        }
    }

    public sealed class TelemetryServer : IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<ReceivedRequest> _requests = new List<ReceivedRequest>();
        private HttpListener _listener;
        private Task _loop;

        /// <summary>
        /// http://127.0.0.1:port/ once started
        /// </summary>
        public Uri BaseUri { get; private set; }

        /// <summary>
        /// Status answered to GET requests
        /// </summary>
        public int StatusCode { get; set; } = 200;

        /// <summary>
        /// The requests received so far, oldest first (a copy)
        /// </summary>
        public IReadOnlyList<ReceivedRequest> Requests
        {
            get
            {
                lock (_lock)
                {
                    return _requests.ToArray();
                }
            }
        }

        /// <summary>
        /// Start listening on a free port of 127.0.0.1
        /// </summary>
        public void Start()
        {
            if (_listener != null)
            {
                throw new InvalidOperationException("The telemetry server is already started");
            }

            for (var attempt = 0; ; attempt++)
            {
                var baseUri = new Uri($"http://127.0.0.1:{GetFreePort()}/");
                var listener = new HttpListener();
                listener.Prefixes.Add(baseUri.ToString());
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException) when (attempt < 10)
                {
                    // The port was taken between finding it and binding it: try another
                    listener.Close();
                    continue;
                }

                _listener = listener;
                BaseUri = baseUri;
                break;
            }

            _loop = Task.Run(Serve);
        }

        public void Dispose()
        {
            var listener = _listener;
            if (listener == null)
            {
                return;
            }

            _listener = null;
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }

            try
            {
                _loop?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
        }

        private async Task Serve()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                lock (_lock)
                {
                    _requests.Add(new ReceivedRequest(request.HttpMethod, request.Url.AbsolutePath, request.UserAgent));
                }

                var response = context.Response;
                response.StatusCode = request.HttpMethod == "GET" ? StatusCode : 405;
                response.ContentLength64 = 0;
                response.Close();
            }
            catch (Exception)
            {
                // A client that went away is no concern of the stand-in
            }
        }

        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            try
            {
                return ((IPEndPoint)probe.LocalEndpoint).Port;
            }
            finally
            {
                probe.Stop();
            }
        }
    }
}
