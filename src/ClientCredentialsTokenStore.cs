/*
 * Gets access tokens with the OAuth client-credentials grant and keeps them fresh on a timer.
 * Start fetches the first token. Each successful fetch writes the access token through the
 * persistence and, when the server gives a lifetime, schedules the next fetch at 90% of it, with a
 * minimum of 60 seconds. Timer fetches replace the held response and raise
 * RefreshTokenResponseChanged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Taldeto.Oems.WebService.Auth.Extensions;

namespace Taldeto.Oems.WebService
{
    class ClientCredentialsTokenStore : ITokenStore, IDisposable
    {

        /// <summary>
        /// Ten minutes is only the initial interval. The timer stays stopped until
        /// ScheduleNextTokenRefresh starts it, and because it auto-resets, it keeps firing at the
        /// last interval set.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(1000 * 60 * 10);
        private readonly string _clientId;
        private readonly ITokenPersistence _tokenPersistence;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Lower bound in seconds on the refresh interval, so that a very short lifetime cannot
        /// make the timer fire back to back.
        /// </summary>
        private readonly double _minTokenRefreshInterval = 60.0;
        /// <summary>
        /// The logger's category is TokenStore, so this class's messages appear under that name.
        /// </summary>
        private readonly ILogger<TokenStore> _log;
        private readonly string _url;
        private bool _disposedValue;
        private RefreshTokenResponse _refreshTokenResponse;
        private double _tokenRefreshInterval;
        private readonly string _clientSecret;

        public ClientCredentialsTokenStore(ITokenPersistence tokenPersistence, HttpClient httpClient, string url, string clientId, ILoggerFactory loggerFactory = null, string clientSecret = null)
        {
            _tokenPersistence = tokenPersistence;
            _httpClient = httpClient;
            _url = url;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _log = LoggerUtils.createOrNullLogger<TokenStore>(loggerFactory);

            // The refresh runs on the timer thread. No caller awaits it, so a failure is logged
            // here, the event is not raised, and the timer tries again at the same interval.
            _timer.Elapsed += async (sender, e) =>
            {
                try
                {
                    _refreshTokenResponse = await FetchTokens().ConfigureAwait(false);
                    RefreshTokenResponseChanged?.Invoke(this, _refreshTokenResponse);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Scheduled token refresh failed.");
                }
            };
        }
        public bool IsAccessTokenFlow()
        {
            return true;
        }

        public event EventHandler<RefreshTokenResponse> RefreshTokenResponseChanged;

        private async Task<RefreshTokenResponse> FetchTokens()
        {
            var form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("client_id", _clientId),
                new KeyValuePair<string, string>("client_secret", _clientSecret),
                new KeyValuePair<string, string>("grant_type", "client_credentials"),
                new KeyValuePair<string, string>("scope", "openid"),
            });

            _log.LogInformation("Fetching token...");
            // Issue the POST request
            var response = await _httpClient.PostAsync(_url, form).ConfigureAwait(false);
            var refreshTokenResponse = response.ToRefreshTokenResponse(_log);
            
            // A reply with no access token throws FormatException before anything is persisted or
            // scheduled.
            if (refreshTokenResponse.AccessToken == null)
                throw new FormatException("Unable to find access_token field.");

            // Log the retrieval and schedule the next refresh
            _log.LogInformation($"Successfully refreshed. Expires in {refreshTokenResponse.ExpiresIn} seconds.");

            await _tokenPersistence.Set(refreshTokenResponse.AccessToken).ConfigureAwait(false);
            // Without a positive lifetime no new interval is set. A timer that was never started
            // stays stopped, and a running one keeps its previous interval.
            if (refreshTokenResponse.ExpiresIn > 0)
            {
                // With expires_in 3600, this gives 3600 - 360 = 3240 s, scheduled as 3,240,000 ms.
                // With expires_in 50, it gives 45, which is raised to 60.
                _tokenRefreshInterval = Math.Max(_minTokenRefreshInterval, (refreshTokenResponse.ExpiresIn - refreshTokenResponse.ExpiresIn * 0.1));
                ScheduleNextTokenRefresh(_tokenRefreshInterval * 1000);
            }
            return refreshTokenResponse;
        }

        /// <summary>
        /// Gets the first token and starts the timer. Exceptions here reach the caller, while timer
        /// refreshes only log them.
        /// </summary>
        public async Task<RefreshTokenResponse> Start()
        {
            _refreshTokenResponse = await FetchTokens().ConfigureAwait(false);
            return _refreshTokenResponse;
        }

        public void ScheduleNextTokenRefresh(double interval)
        {
            _timer.Interval = interval;
            _timer.Start();
        }

        /// <summary>
        /// Disposes the timer and the HttpClient passed in, which APIClient creates for this store
        /// alone. A second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _timer.Dispose();
                    _httpClient.Dispose();
                }
                _disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
