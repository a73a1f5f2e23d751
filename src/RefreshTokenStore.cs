/*
 * Shares one OAuth refresh-token session between processes through a single persisted JSON copy of
 * the token response. An active store refreshes over HTTP once the stored token has expired, then
 * writes the new response with its absolute expiry back to the file. An inactive store never calls
 * the server; it polls the file until another writer changes it. Both then schedule a recheck from
 * the remaining lifetime, and each timer run that yields a response raises
 * RefreshTokenResponseChanged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Taldeto.Oems.WebService.Auth.Extensions;

namespace Taldeto.Oems.WebService
{
    internal class RefreshTokenStore : ITokenStore, IDisposable
    {
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(1000 * 60 * 10);
        private readonly ITokenPersistence _tokenPersistence;
        private readonly HttpClient _httpClient;
        private readonly string _tokenUrl;
        private readonly string _redirectUrl;
        private readonly string _clientId;
        private readonly double _minTokenRefreshInterval = 60.0;
        private readonly ILogger<TokenStore> _log;
        /// <summary>
        /// True makes this instance the one that refreshes. False makes it wait for another
        /// instance to update the file.
        /// </summary>
        private readonly bool _active;
        /// <summary>
        /// Besides guarding Dispose, this flag is read by the polling loop in FetchTokens, which
        /// stops waiting once it is set.
        /// </summary>
        private bool _disposedValue;
        private RefreshTokenResponse _refreshTokenResponse;
        private double _tokenRefreshInterval;

        public RefreshTokenStore(ITokenPersistence tokenPersistence, HttpClient httpClient, string tokenUrl, string redirectUrl, string clientId, ILoggerFactory loggerFactory = null, bool active = true)
        {
            _tokenPersistence = tokenPersistence;
            _httpClient = httpClient;
            _tokenUrl = tokenUrl;
            _redirectUrl = redirectUrl;
            _clientId = clientId;
            _log = LoggerUtils.createOrNullLogger<TokenStore>(loggerFactory);
            _active = active;

            _timer.Elapsed += async (sender, e) =>
            {
                try
                {
                    _refreshTokenResponse = await FetchTokens().ConfigureAwait(false);
                    if (_refreshTokenResponse != null)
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
        public bool IsAccessTokenFlow()
        {
            return true;
        }

        public event EventHandler<RefreshTokenResponse> RefreshTokenResponseChanged;

        private async Task<RefreshTokenResponse> FetchTokens()
        {
            // The persisted value must be the JSON written below, including expires_at. The stored
            // expires_in is ignored and recomputed.
            var tokenStored = await _tokenPersistence.Get().ConfigureAwait(false);
            var refreshTokenResponse = JsonSerializer.Deserialize<RefreshTokenResponse>(tokenStored);

            // Remaining life comes from the stored absolute expiry. For example, expires_at 1000
            // with the clock at 940 gives 60 s, and a past expiry gives a negative value.
            refreshTokenResponse.ExpiresIn = refreshTokenResponse.ExpiresAt - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // An active store acts only once the token has expired. An inactive one also treats 5
            // s or less as expired, so it starts waiting slightly earlier.
            if (refreshTokenResponse.ExpiresIn <= (_active ? 0 : 5))
            {
                if (_active)
                {
                    var form = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("client_id", _clientId),
                            new KeyValuePair<string, string>("grant_type", "refresh_token"),
                            new KeyValuePair<string, string>("redirect_uri", _redirectUrl),
                            new KeyValuePair<string, string>("scope", "openid profile email"),
                            new KeyValuePair<string, string>("refresh_token", refreshTokenResponse.RefreshToken),
                        });

                    _log.LogInformation("Fetching token...");
                    // Issue the POST request
                    var response = await _httpClient.PostAsync(_tokenUrl, form).ConfigureAwait(false);
                    refreshTokenResponse = response.ToRefreshTokenResponse(_log);
                    // Stamps the absolute expiry from the server's expires_in, so any process
                    // reading the file can compute the remaining life.
                    refreshTokenResponse.ExpiresAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + refreshTokenResponse.ExpiresIn;
                    
                    if (refreshTokenResponse.AccessToken == null)
                        throw new FormatException("Unable to find access_token field.");

                    // Both tokens are required. If either check fails, the call throws before the
                    // file is overwritten, so the old token stays stored.
                    if (refreshTokenResponse.RefreshToken == null)
                        throw new FormatException("Unable to find refresh_token field.");

                    // Log the retrieval and schedule the next refresh
                    _log.LogInformation($"Successfully refreshed. Expires in {refreshTokenResponse.ExpiresIn} seconds.");

                    // The whole response is saved as JSON under its wire names, which is the
                    // format read at the top of this method by every instance.
                    var tokenToSave = JsonSerializer.Serialize(refreshTokenResponse);
                    await _tokenPersistence.Set(tokenToSave).ConfigureAwait(false);
                }
                else
                {
                    var oldRefreshTokenStoredJson = tokenStored;
                    // Waits in 6-second steps until the stored text differs from the text first
                    // read, that is, until some writer has changed the file. A read failure
                    // propagates out of the loop.
                    while (!_disposedValue && oldRefreshTokenStoredJson.Equals(tokenStored))
                    {
                        await Task.Delay(6000);
                        tokenStored = await _tokenPersistence.Get().ConfigureAwait(false);
                    }

                    // A null result means the store was disposed while waiting. The timer handler
                    // does not raise the event for it, and Start passes it to its caller.
                    if (_disposedValue)
                        return null;

                    refreshTokenResponse = JsonSerializer.Deserialize<RefreshTokenResponse>(tokenStored);
                    refreshTokenResponse.ExpiresIn = refreshTokenResponse.ExpiresAt - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
            }

            if (refreshTokenResponse.ExpiresIn > 0)
            {
                // The interval is 90% of the remaining life, minus 5 s for an inactive store, with
                // a minimum of 60 s; for example, 3600 s left gives 3240 s active or 3235 s
                // inactive. Because an active store refreshes only after expiry, the checks close
                // in on it: 360 s left schedules 324 s, leaving 36 s, which schedules 60 s, and by
                // then the token has expired and is refreshed.
                _tokenRefreshInterval = Math.Max(_minTokenRefreshInterval, (refreshTokenResponse.ExpiresIn - refreshTokenResponse.ExpiresIn * 0.1) - ((_active) ? 0 : 5));
                ScheduleNextTokenRefresh(_tokenRefreshInterval * 1000);
            }
            return refreshTokenResponse;
        }

        /// <summary>
        /// Unlike the other stores, Start does not keep its result in _refreshTokenResponse, which
        /// only timer runs set.
        /// </summary>
        public async Task<RefreshTokenResponse> Start()
        {
            return await FetchTokens().ConfigureAwait(false);
        }

        public void ScheduleNextTokenRefresh(double interval)
        {
            _timer.Interval = interval;
            _timer.Start();
        }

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
