using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Network;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    /// <summary>
    /// Sends the installation telemetry requests, with the User-Agent set once for the process
    /// </summary>
    public class TelemetryNetworkController
    {
        private static readonly HttpClient _httpClient = new HttpClient();
        private static UserAgent _userAgent;

        private readonly ILogging _logging;

        public TelemetryNetworkController(ILogging logging)
        {
            _logging = logging;
        }

        /// <summary>
        /// Set the user agent for the life of the process; false when it was already set
        /// </summary>
        public bool SetUserAgent(UserAgent userAgent)
        {
            return Interlocked.CompareExchange(ref _userAgent, userAgent, null) == null;
        }

        public UserAgent GetUserAgent()
        {
            return _userAgent;
        }

        /// <summary>
        /// HTTP GET of the URI with the user agent; true on a success status
        /// </summary>
        public async Task<bool> SendGetRequest(Uri requestUri)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri))
                {
                    var userAgent = GetUserAgent();
                    if (userAgent != null)
                    {
                        request.Headers.TryAddWithoutValidation("User-Agent", userAgent.ToString());
                    }

                    using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return true;
                        }

                        _logging.TraceError($"GET {requestUri} returned {(int)response.StatusCode} {response.ReasonPhrase}", GetType(), nameof(SendGetRequest));
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                _logging.TraceError($"GET {requestUri} failed", e, GetType(), nameof(SendGetRequest));
                return false;
            }
        }
    }
}
