using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Network;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    /// <summary>
    /// Sends the installation telemetry requests, with the User-Agent set once for the process
    /// </summary>
    public class TelemetryNetworkController
    {
        private static readonly HttpClient _httpClient = new HttpClient();
        private static readonly object _userAgentLock = new object();
        private static UserAgent _userAgent;

        private readonly ILogging _logging;

        public TelemetryNetworkController(ILogging logging)
        {
            if (logging == null)
            {
                throw new ArgumentNullException(nameof(logging));
            }

            _logging = logging;
        }

        /// <summary>
        /// Set the user agent for the life of the process; false when it was already set
        /// </summary>
        public bool SetUserAgent(UserAgent userAgent)
        {
            if (userAgent == null)
            {
                throw new ArgumentNullException(nameof(userAgent));
            }

            lock (_userAgentLock)
            {
                if (_userAgent != null)
                {
                    return false;
                }

                _userAgent = userAgent;
                return true;
            }
        }

        /// <summary>
        /// The user agent of the process; null when not set
        /// </summary>
        public UserAgent GetUserAgent()
        {
            lock (_userAgentLock)
            {
                return _userAgent;
            }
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
