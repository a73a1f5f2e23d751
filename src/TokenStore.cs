/*
 * Keeps an OAuth session alive with the refresh-token grant, starting from a refresh token read
 * from persistence. Start performs the first refresh. Each success keeps the returned refresh
 * token in memory, writes it through the persistence, and schedules the next refresh at 90% of the
 * lifetime, with a minimum of 60 seconds. Timer refreshes replace the held response and raise
 * RefreshTokenResponseChanged, and every failure is logged before it is rethrown.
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
    internal class TokenStore : ITokenStore, IDisposable
    {
        /// <summary>
        /// Ten minutes is only the initial interval. The timer runs once ScheduleNextTokenRefresh
        /// starts it and keeps firing at the last interval set.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(1000 * 60 * 10);
        private readonly string _clientId;
        private readonly ITokenPersistence _tokenPersistence;
        private readonly HttpClient _httpClient;
        private readonly double _minTokenRefreshInterval = 60.0;
        private readonly ILogger<TokenStore> _log;
        private readonly string _url;
        /// <summary>
        /// Null until the first refresh, and from then on the refresh token the server last
        /// returned.
        /// </summary>
        private string _refreshToken;
        private bool _disposedValue;
        private RefreshTokenResponse _refreshTokenResponse;
        private double _tokenRefreshInterval;

        public TokenStore(ITokenPersistence tokenPersistence, HttpClient httpClient, string url, string clientId, ILoggerFactory loggerFactory = null)
        {
            _tokenPersistence = tokenPersistence;
            _httpClient = httpClient;
            // The 30-second timeout is set on the caller's HttpClient itself. A request that runs
            // past it fails with TaskCanceledException, which is caught below.
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            _url = url;
            _clientId = clientId;
            _log = LoggerUtils.createOrNullLogger<TokenStore>(loggerFactory);

            _timer.Elapsed += async (sender, e) =>
            {
                try
                {
                    _refreshTokenResponse = await FetchTokens().ConfigureAwait(false);
                    RefreshTokenResponseChanged?.Invoke(this, _refreshTokenResponse);
                }
                catch (Exception ex)
                {
                    // No caller awaits a scheduled refresh. The timer tries again at the same
                    // interval.
                    _log.LogError(ex, "Scheduled token refresh failed.");
                }
            };
        }
        /// <summary>
        /// Returns false, while the other two stores return true.
        /// </summary>
        public bool IsAccessTokenFlow()
        {
            return false;
        }

        public event EventHandler<RefreshTokenResponse> RefreshTokenResponseChanged;

        private async Task<RefreshTokenResponse> FetchTokens()
        {
            try
            {
                // Prepare the body of the request
                if (_refreshToken == null)
                {
                    // The file is read only on the first call. After that the in-memory token,
                    // the latest one received, is used.
                    _refreshToken = await _tokenPersistence.Get().ConfigureAwait(false);
                }
                var form = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("client_id", _clientId),
                    new KeyValuePair<string, string>("refresh_token", _refreshToken),
                    new KeyValuePair<string, string>("grant_type", "refresh_token"),
                });

                _log.LogInformation("Refreshing token...");
                // Issue the POST request
                var response = await _httpClient.PostAsync(_url, form).ConfigureAwait(false);
                var refreshTokenResponse = response.ToRefreshTokenResponse(_log);
                // Both a refresh token and an id token must come back, and the access token is not
                // checked. A failed check throws before the held and stored token are replaced.
                if (refreshTokenResponse.RefreshToken == null || refreshTokenResponse.IdToken == null)
                    throw new FormatException("Unable to find refresh_token and id_token fields.");

                // Log the retrieval and schedule the next refresh
                _log.LogInformation($"Successfully refreshed. Expires in {refreshTokenResponse.ExpiresIn} seconds.");

                // The new refresh token is persisted and sent on the next refresh, since a server
                // that rotates refresh tokens refuses one that has been used.
                _refreshToken = refreshTokenResponse.RefreshToken;
                await _tokenPersistence.Set(refreshTokenResponse.RefreshToken).ConfigureAwait(false);
                if (refreshTokenResponse.ExpiresIn > 0)
                {
                    // With expires_in 300, this gives 300 - 30 = 270 s, scheduled as 270,000 ms.
                    // With expires_in 40, it gives 36, which is raised to 60.
                    _tokenRefreshInterval = Math.Max(_minTokenRefreshInterval, (refreshTokenResponse.ExpiresIn - refreshTokenResponse.ExpiresIn * 0.1));
                    ScheduleNextTokenRefresh(_tokenRefreshInterval * 1000);
                }
                return refreshTokenResponse;
            }
            catch (TaskCanceledException tc)
            {
                _log.LogError(tc, "Token Refresh request timed out.");
                throw;
            }
            catch (HttpRequestException hre)
            {
                _log.LogError(hre, "Token refresh request failed.");
                throw;
            }
            catch (Exception e)
            {
                _log.LogError(e, "Exception Occurred.");
                throw;
            }
        }

        /// <summary>
        /// Performs the first refresh for the caller. If the persistence read or the server request
        /// fails, the exception propagates here.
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
        /// Disposes the timer and the HttpClient passed in, whose timeout the constructor changed.
        /// A second call does nothing.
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
