/*
 * Drives APIClient sessions against a StandIn server to check how each sign-in route fetches,
 * stores and refreshes tokens, and how server warnings, close frames and shutdown reach the
 * client's callbacks. Most tests use the collection fixture that the constructor receives, while
 * tests that change token lifetimes or stop the server start a StandIn of their own. Token state
 * passes between steps through persistence files on disk, which the tests seed before Connect and
 * read back afterwards. LogRecorder lets a test count the library's log lines, so it can see
 * background refreshes that have no other visible result.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Taldeto.Oems.WebService.Exceptions;
using Xunit;

namespace Taldeto.Oems.WebService.Tests
{
    /// <summary>
    /// Keeps what the library logs, so a test can see a session authenticate.
    /// </summary>
    public sealed class LogRecorder : ILoggerFactory, ILogger
    {
        /// <summary>
        /// The queue allows concurrent use, because logging can happen on threads other than the
        /// test's while the test counts messages.
        /// </summary>
        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Every category gets this same instance, so all loggers the library creates write into
        /// one queue.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;

        public void AddProvider(ILoggerProvider provider)
        {
        }

        /// <summary>
        /// Scopes are ignored, and messages are stored without scope data.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => null;

        /// <summary>
        /// Every level is enabled, so no message is filtered out before Log runs.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Stores the rendered text, which the tests compare against exact strings such as
            // 'Successfully authenticated.'.
            Messages.Enqueue(formatter(state, exception));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Joins the collection whose fixture is SharedStandIn, so these tests share one server process
    /// that is created once for the collection.
    /// </summary>
    [Collection("stand-in")]
    public class SessionTests
    {
        /// <summary>
        /// Upper bound for waiting on any single callback, so a hang fails the test through
        /// WaitAsync's TimeoutException instead of blocking forever.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
        private readonly StandIn _standIn;

        public SessionTests(SharedStandIn standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// Builds a client that always carries a client secret, unlike the tests that sign in
        /// through stored tokens. The 'equities' group and the fixture server are the defaults, and
        /// a test that needs its own server passes it as standIn. Callbacks and a logger left null
        /// are handed on as null.
        /// </summary>
        private APIClient ClientCredentials(string clientId = "oems-app", string secret = "oems-secret", string user = "alice", Action onClosing = null, Action onClose = null,
            Action<JsonElement> onWarning = null, Action<int?, string> onDisconnect = null, StandIn standIn = null, ILoggerFactory loggerFactory = null)
        {
            standIn ??= _standIn;
            return new APIClient(standIn.Api, standIn.TokenEndpoint, clientId, "equities", user, loggerFactory, onClosing: onClosing, onClose: onClose,
                clientSecret: secret, onWarning: onWarning, onDisconnect: onDisconnect);
        }

        [Fact]
        public async Task ConnectsWithClientCredentialsAndWritesTheAccessToken()
        {
            // Deleting the token file first means the later read can only see what this Connect
            // wrote.
            var tokenFile = new ClientCredentialsTokenPersistence().TokenFilePath;
            File.Delete(tokenFile);

            using var client = ClientCredentials();
            await client.Connect();

            // The access token is expected to be exactly 48 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{48}$", File.ReadAllText(tokenFile));
        }

        [Fact]
        public async Task ConnectFailsOnAWrongSecretOrAnUnknownUser()
        {
            using var wrongSecret = ClientCredentials(secret: "guess");
            // A bad secret is refused as an OAuth error: HTTP 401 with error 'invalid_client'.
            var refused = await Assert.ThrowsAsync<OAuth2Exception>(() => wrongSecret.Connect());
            Assert.Equal(401, refused.Code);
            Assert.Equal("invalid_client", refused.Body.Error);

            using var unknownUser = ClientCredentials(user: "mallory");
            // A valid secret with a user the server does not know fails with a
            // ResponseErrorException rather than an OAuth2Exception, and carries a non-zero code.
            var error = await Assert.ThrowsAsync<ResponseErrorException>(() => unknownUser.Connect());
            Assert.NotEqual(0, error.Code);
        }

        [Fact]
        public async Task ConnectsWithAStoredRefreshTokenAndStoresTheNewOne()
        {
            // Seeds the default store with the refresh token that the server's data accepts,
            // before a client built without a secret connects.
            var persistence = new DefaultTokenPersistence();
            await persistence.Set("oems-refresh");

            // No secret and no store are passed, so the test expects the client to read the
            // default store that was just seeded.
            using var client = new APIClient(_standIn.Api, _standIn.TokenEndpoint, "oems-app", "equities", "alice");
            await client.Connect();

            // The stand-in only accepts an id token as idToken, so Connect shows it was sent.
            Assert.Matches("^[0-9a-f]{48}$", await persistence.Get());
        }

        /// <summary>
        /// Writes the JSON form of a RefreshTokenResponse into the file that
        /// RefreshTokenPersistence manages, so a test can start a client from a chosen token state.
        /// </summary>
        private static async Task WriteTokenFile(string refreshToken, string accessToken, long expiresAt)
        {
            await new RefreshTokenPersistence().Set(JsonSerializer.Serialize(new RefreshTokenResponse { RefreshToken = refreshToken, AccessToken = accessToken, ExpiresAt = expiresAt }));
        }

        private static RefreshTokenResponse ReadTokenFile()
        {
            return JsonSerializer.Deserialize<RefreshTokenResponse>(File.ReadAllText(new RefreshTokenPersistence().TokenFilePath));
        }

        [Fact]
        public async Task ConnectsWithAnExpiredRefreshTokenFileAndRewritesIt()
        {
            // The access token expired 10 s ago, so Connect has to refresh before it can sign in,
            // and the rewritten file is then checked for fresh values.
            await WriteTokenFile("oems-refresh", "expired", DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 10);

            using var client = new APIClient(_standIn.Api, _standIn.TokenEndpoint, "oems-app", "equities", "alice", redirectEndpoint: "http://127.0.0.1/callback");
            await client.Connect();

            var stored = ReadTokenFile();
            Assert.Matches("^[0-9a-f]{48}$", stored.AccessToken);
            Assert.Matches("^[0-9a-f]{48}$", stored.RefreshToken);
            // The new expiry should be about an hour out, between 3500 and 3600 s from now.
            Assert.InRange(stored.ExpiresAt - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 3500, 3600);
        }

        [Fact]
        public async Task APassiveRefreshTokenStoreWaitsForAnotherProcessToRewriteTheFile()
        {
            // Expiry is 3 s ahead and isActive is false, so the client must wait for the file to
            // change instead of refreshing by itself.
            await WriteTokenFile("oems-refresh", "expired", DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3);

            using var client = new APIClient(_standIn.Api, _standIn.TokenEndpoint, "oems-app", "equities", "alice", redirectEndpoint: "http://127.0.0.1/callback", isActive: false);
            var connect = client.Connect();
            // After 1 s, Connect must still be pending, which shows it is waiting rather than
            // refreshing or failing.
            await Task.Delay(1000);
            Assert.False(connect.IsCompleted);

            // Acts as the active process: it spends the refresh token at the token endpoint and
            // writes the result with an hour's expiry, which should release the pending Connect.
            var fresh = await _standIn.Token(("client_id", "oems-app"), ("grant_type", "refresh_token"), ("refresh_token", "oems-refresh"));
            await WriteTokenFile((string)fresh["refresh_token"], (string)fresh["access_token"], DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600);
            await connect.WaitAsync(Wait);
            // The file still holds the test's token, so the passive client did not replace it with
            // one of its own.
            Assert.Equal((string)fresh["access_token"], ReadTokenFile().AccessToken);
        }

        [Fact]
        public async Task EachTokenRefreshAuthenticatesTheOpenSocketAgain()
        {
            // A 30 s token lifetime in the server's data makes a refresh come due during the test
            // instead of after an hour.
            using var standIn = new StandIn(data => data["tokenLifetimeSeconds"] = 30);
            var log = new LogRecorder();
            Exception error = null;
            using var client = ClientCredentials(standIn: standIn, loggerFactory: log);
            // Any error raised on the client during the whole test is kept here, and it must still
            // be null at the end.
            client.Error += e => error = e;
            await client.Connect();

            // The stand-in takes each issued refresh token once, so the second refresh needs the new one.
            var rotated = new DefaultTokenPersistence("oemsws_rotated_token");
            // The rotated client starts from the token returned here, kept in a store with its own
            // name, so it never presents 'oems-refresh', which this call has just used up.
            await rotated.Set((string)(await standIn.Token(("client_id", "oems-app"), ("grant_type", "refresh_token"), ("refresh_token", "oems-refresh")))["refresh_token"]);
            var rotatedLog = new LogRecorder();
            // This client gets the rotated store and no secret.
            using var rotatedClient = new APIClient(standIn.Api, standIn.TokenEndpoint, "oems-app", "equities", "alice", rotatedLog, rotated);
            await rotatedClient.Connect();

            // A refresh that meets a token endpoint that has gone away is logged, and the process lives on.
            using var gone = new StandIn(data => data["tokenLifetimeSeconds"] = 30);
            var goneLog = new LogRecorder();
            using var credentials = ClientCredentials(standIn: gone, loggerFactory: goneLog);
            await credentials.Connect();
            var stored = new DefaultTokenPersistence("oemsws_gone_token");
            await stored.Set("oems-refresh");
            using var storedToken = new APIClient(gone.Api, gone.TokenEndpoint, "oems-app", "equities", "alice", goneLog, stored);
            await storedToken.Connect();
            var fresh = await gone.Token(("client_id", "oems-app"), ("grant_type", "refresh_token"), ("refresh_token", "oems-refresh"));
            // The expiry is 30 s out, so the file-based client also has a refresh due while the
            // server is down.
            await WriteTokenFile((string)fresh["refresh_token"], (string)fresh["access_token"], DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 30);
            using var tokenFile = new APIClient(gone.Api, gone.TokenEndpoint, "oems-app", "equities", "alice", goneLog, redirectEndpoint: "http://127.0.0.1/callback");
            await tokenFile.Connect();
            // The server is stopped only after all three clients have connected, so each client's
            // scheduled refresh meets a dead endpoint.
            gone.Stop();

            // The stores refresh after 90% of 30 s, but never sooner than 60 s.
            var deadline = DateTime.UtcNow.AddSeconds(90);
            while ((log.Messages.Count(x => x == "Successfully authenticated.") < 2 || rotatedLog.Messages.Count(x => x == "Successfully authenticated.") < 2
                    || goneLog.Messages.Count(x => x == "Scheduled token refresh failed.") < 3) && DateTime.UtcNow < deadline)
                await Task.Delay(500);

            // Each client expects exactly two sign-ins, one from Connect and one after the
            // refresh, and exactly three failures, one for each client of the stopped server.
            Assert.Equal(2, log.Messages.Count(x => x == "Successfully authenticated."));
            Assert.Equal(2, rotatedLog.Messages.Count(x => x == "Successfully authenticated."));
            Assert.Equal(3, goneLog.Messages.Count(x => x == "Scheduled token refresh failed."));
            // A failed refresh must only be logged, not raised through Error.
            Assert.Null(error);
        }

        [Fact]
        public async Task FetchAvailableUsersListsEachUsersGroups()
        {
            var closed = 0;
            using var single = ClientCredentials(onClose: () => closed++);
            // Called without Connect, so the lookup works on a client that has no open session.
            var pairing = await single.FetchAvailableUsers();
            // The result maps each user name to a group list, and 'oems-app' sees only alice in
            // 'equities'.
            Assert.Equal(new[] { "equities" }, pairing["alice"]);
            Assert.Single(pairing);
            // The lookups' own sessions are not the client: closing them does not call onClose.
            Assert.Equal(0, closed);

            // Each client id is tied to its own users in the server data, so the three ids give
            // three different maps.
            using var desk = ClientCredentials("desk-app", "desk-secret");
            var users = await desk.FetchAvailableUsers();
            Assert.Equal(new[] { "alice", "bob" }, users.Keys.OrderBy(x => x));
            Assert.Equal(new[] { "equities" }, users["alice"]);
            Assert.Equal(new[] { "equities", "fx" }, users["bob"]);

            using var solo = ClientCredentials("solo-app", "solo-secret");
            var groups = await solo.FetchAvailableUsers();
            Assert.Equal(new[] { "fx", "rates" }, groups["carol"]);
            Assert.Single(groups);
        }

        [Fact]
        public async Task ServerWarningsCloseCodesAndDisposeReachTheCallbacks()
        {
            // Each callback completes a TaskCompletionSource, and TrySetResult keeps a repeated
            // callback from throwing.
            var warning = new TaskCompletionSource<JsonElement>();
            var disconnect = new TaskCompletionSource<(int?, string)>();
            var error = new TaskCompletionSource<Exception>();
            var closed = 0;
            var client = ClientCredentials(onWarning: x => warning.TrySetResult(x), onDisconnect: (code, reason) => disconnect.TrySetResult((code, reason)), onClose: () => closed++);
            client.Error += e => error.TrySetResult(e);
            await client.Connect();

            // Admin routes on the server push a warning and then a close frame to the open socket.
            await _standIn.Post("/admin/warning", "{\"text\":\"slow down\"}");
            Assert.Equal("slow down", (await warning.Task.WaitAsync(Wait)).GetProperty("text").GetString());

            // The reason is URL-encoded in the query and should reach onDisconnect decoded, with
            // the HardLimit code unchanged.
            await _standIn.Post($"/admin/close?code={SlowConsumerCloseCodes.HardLimit}&reason=too%20slow");
            Assert.Equal((SlowConsumerCloseCodes.HardLimit, "too slow"), await disconnect.Task.WaitAsync(Wait));
            // An orderly close ends the message loop without an error.
            await Task.Delay(1000);
            // Checked after a one-second wait, so an Error raised late by the ending message loop
            // would already have arrived.
            Assert.False(error.Task.IsCompleted);

            // Disposing twice must call onClose only once.
            client.Dispose();
            client.Dispose();
            Assert.Equal(1, closed);
        }

        [Fact]
        public async Task AStoppingServerSendsShutdownThenCloses()
        {
            // Uses its own server, because Stop ends the process and the shared one has to stay up
            // for the other tests.
            using var standIn = new StandIn();
            var closing = new TaskCompletionSource();
            var disconnect = new TaskCompletionSource<int?>();
            using var client = ClientCredentials(standIn: standIn, onClosing: () => closing.TrySetResult(), onDisconnect: (code, reason) => disconnect.TrySetResult(code));
            await client.Connect();

            // SIGTERM lets the server shut down in order, so the client should see onClosing
            // before the socket closes.
            standIn.Stop();

            await closing.Task.WaitAsync(Wait);
            // 1001 is the WebSocket close code for an endpoint going away.
            Assert.Equal(1001, await disconnect.Task.WaitAsync(Wait));
        }
    }
}
