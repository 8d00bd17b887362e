// Stand-in for the product's installation-telemetry HTTP server (https://telemetry*.example), for tests
// only: an HttpListener on http://127.0.0.1:<free port>/ that records the path and User-Agent of each
// request and answers with StatusCode (200 unless changed). Start() it, send to BaseUri, read Requests.

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TelemetryServerStub
{
    public class ReceivedRequest
    {
        public string Path { get; set; }

        public string UserAgent { get; set; }
    }

    public sealed class TelemetryServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<ReceivedRequest> _requests = new List<ReceivedRequest>();

        public Uri BaseUri { get; private set; }

        public int StatusCode { get; set; } = 200;

        public IReadOnlyList<ReceivedRequest> Requests
        {
            get
            {
                lock (_requests)
                {
                    return _requests.ToArray();
                }
            }
        }

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUri = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();

            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return; // stopped
                }

                lock (_requests)
                {
                    _requests.Add(new ReceivedRequest { Path = context.Request.Url.AbsolutePath, UserAgent = context.Request.UserAgent });
                }

                context.Response.StatusCode = StatusCode;
                context.Response.Close();
            }
        }
    }
}
