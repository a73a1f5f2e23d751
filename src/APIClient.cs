/*
 * Builds one session and a set of typed services that all share it, and provides connect, user
 * lookup, error forwarding and disposal on top of it. The constructor chooses one of three token
 * stores from the arguments it is given. Unless the caller supplies a persistence, it pairs that
 * store with a matching file-based one, then hands the store and the lifecycle callbacks to the
 * session. Each service is built over that session, and most also get a subscriber bound to a
 * topic name such as "orders". Connect opens the shared session, while FetchAvailableUsers works
 * on throwaway clones of it, each with a new socket.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Taldeto.Oems.WebService.Services;
using Taldeto.Oems.WebService.Parameters;
using System.Reflection;
using System.Text.Json;

namespace Taldeto.Oems.WebService
{
    public class APIClient : IDisposable
    {
        private readonly ISession _session;
        private readonly ILogger<APIClient> _log;
        /// <summary>
        /// Only apiEndpoint, tokenEndpoint and clientId are required. The token flow depends on
        /// redirectEndpoint and clientSecret, checked in that order, and isActive is used only by
        /// the redirect flow.
        /// </summary>
        public APIClient(string apiEndpoint, string tokenEndpoint, string clientId, string group = null, string user = null, ILoggerFactory loggerFactory = null, ITokenPersistence tokenPersistence = null, Action onClosing = null, Action onClose = null, string clientSecret = null, string redirectEndpoint = null, bool isActive = true, Action<JsonElement> onWarning = null, Action<int?, string> onDisconnect = null)
        {
            // Without a factory, logging goes to a no-op logger. The factory itself, possibly
            // null, is still passed on to the token stores, the session and the order service.
            _log = loggerFactory == null ? NullLogger<APIClient>.Instance : loggerFactory.CreateLogger<APIClient>();
            var assembly = Assembly.GetExecutingAssembly();
            var attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            var version = attribute.InformationalVersion;
            _log.LogInformation("Creating API connection using oemsws.net-" + version);
            // A redirect endpoint selects the shared refresh-token flow even when a client secret
            // is also given, so the secret is ignored in that case.
            if (redirectEndpoint != null)
            {
                tokenPersistence = tokenPersistence == null ? new RefreshTokenPersistence() : tokenPersistence;
                // This store shares one token file between instances. isActive decides whether
                // this instance refreshes the token itself or waits for another instance to
                // rewrite the file.
                var refreshTokenStore = new RefreshTokenStore(tokenPersistence, new System.Net.Http.HttpClient(), tokenEndpoint, redirectEndpoint, clientId, loggerFactory, isActive);
                _session = new Session(new ClientWebSocketWrapper(), refreshTokenStore, apiEndpoint, group, user, loggerFactory, onClosing, onClose, onWarning, onDisconnect);
            }
            else if (clientSecret == null)
            {
                tokenPersistence = tokenPersistence == null ? new DefaultTokenPersistence() : tokenPersistence;
                var tokenStore = new TokenStore(tokenPersistence, new System.Net.Http.HttpClient(), tokenEndpoint, clientId, loggerFactory);
                _session = new Session(new ClientWebSocketWrapper(), tokenStore, apiEndpoint, group, user, loggerFactory, onClosing, onClose, onWarning, onDisconnect);
            }
            else
            {
                // A secret alone selects the client-credentials grant. Its default persistence can
                // only write, which is enough because that store only calls Set.
                tokenPersistence = tokenPersistence == null ? new ClientCredentialsTokenPersistence() : tokenPersistence;
                var tokenStore = new ClientCredentialsTokenStore(tokenPersistence, new System.Net.Http.HttpClient(), tokenEndpoint, clientId, loggerFactory, clientSecret);
                _session = new Session(new ClientWebSocketWrapper(), tokenStore, apiEndpoint, group, user, loggerFactory, onClosing, onClose, onWarning, onDisconnect);
            }

            // The order, position and borrow subscribers are the deserializing kind, typed with
            // their update records. The rest are plain subscribers, each bound to its own topic
            // name.
            OrderService = new OrderService(_session, new ListSubscriberDeserializer<OrderUpdate, OrderSubscriptionUpdate>(_session, "orders"), loggerFactory);
            PositionService = new PositionService(new ListSubscriberDeserializer<PositionUpdate, PositionSubscriptionUpdate>(_session, "positions"));
            ExecutionService = new ExecutionService(new ListSubscriber(_session, "executions"));
            AnalyticsService = new AnalyticsService(new ListSubscriber(_session, "analytics"));
            TradingCapabilityService = new TradingCapabilityService(new ListSubscriber(_session, "tradingcapabilities"));
            ComplianceService = new ComplianceService(_session, new ListSubscriber(_session, "compliances"));
            ProductService = new ProductService(_session);
            BorrowService = new BorrowService(_session, new ListSubscriberDeserializer<BorrowUpdate, BorrowSubscriptionUpdate>(_session, "borrow"));
            AlgoDefinitionService = new AlgoDefinitionService(_session);
            QuoteService = new QuoteService(_session, new ListSubscriber(_session, "quotes"));
            PairService = new PairService(_session);
        }

        public IOrderService OrderService { get; }

        public IPositionService PositionService { get; }

        public IExecutionService ExecutionService { get; }

        public IAnalyticsService AnalyticsService { get; }

        public ITradingCapabilityService TradingCapabilityService { get; }

        public IComplianceService ComplianceService { get; }

        public IProductService ProductService { get; }

        public IBorrowService BorrowService { get; }

        public IAlgoDefinitionService AlgoDefinitionService { get; }

        public IQuoteService QuoteService { get; }

        public IPairService PairService { get; }

        /// <summary>
        /// Opens the shared session that the services were built on. FetchAvailableUsers does not
        /// use this session, since it works on clones.
        /// </summary>
        public async Task Connect(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            await _session.Open(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a map from user name to that user's groups, built from one of three reply
        /// shapes. The reply may give a single user and group, or a list of users whose groups are
        /// fetched one by one, or a list of groups for which the user is fetched using the first
        /// group.
        /// </summary>
        public async Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>>> FetchAvailableUsers(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Each lookup uses its own clone with a new socket and disposes it in finally, so the
            // shared session is never used for these calls.
            var session = _session.Clone(new ClientWebSocketWrapper());
            JsonElement retval;
            try
            {
                retval = await session.FetchAvailableUsers(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Failed to fetch available users");
                // The error is logged and rethrown unchanged, and the finally block still disposes
                // the clone.
                throw;
            }
            finally
            {
                session.Dispose();
            }

            // In the single-user shape, user u1 with group g1 gives the one-entry map {u1: [g1]}.
            if (retval.TryGetProperty("user", out var user) && retval.TryGetProperty("group", out var group))
            {
                return new Dictionary<string, System.Collections.Generic.IEnumerable<string>> { [user.ToString()] = new List<string> { group.ToString() } };
            }
            else if (retval.TryGetProperty("availableUsers", out var availableUsers))
            {
                var usersGroups = new Dictionary<string, System.Collections.Generic.IEnumerable<string>>();

                foreach (var userElement in availableUsers.EnumerateArray())
                {
                    var availableUser = userElement.ToString();
                    session = _session.Clone(new ClientWebSocketWrapper());
                    JsonElement groupRetVal;
                    try
                    {
                        groupRetVal = await session.FetchAvailableGroups(availableUser).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        _log.LogError(e, "Failed to fetch groups for user " + availableUser);
                        // A failed group lookup is logged and that user is left out of the result.
                        // The continue still runs the finally block, so the clone is disposed.
                        continue;
                    }
                    finally
                    {
                        session.Dispose();
                    }

                    if (groupRetVal.TryGetProperty("group", out var userGroup))
                    {
                        usersGroups[availableUser] = new List<string> { userGroup.ToString() };
                    }
                    else if (groupRetVal.TryGetProperty("availableGroups", out var availGroups))
                    {
                        // The group list is a deferred LINQ query over the JSON array, so it is
                        // evaluated again each time the caller enumerates it.
                        usersGroups[availableUser] = availGroups.EnumerateArray().Select(x => x.ToString());
                    }
                    else
                    {
                        // A reply with neither field ends the whole call, and groups already
                        // collected for earlier users are discarded.
                        throw new System.NotSupportedException("group or availableGroups could not be found for " + availableUser);
                    }
                }
                return usersGroups;
            }
            else if (retval.TryGetProperty("availableGroups", out var availableGroups))
            {
                // First throws InvalidOperationException on an empty array. Only the first group
                // is used to ask for the user, but every listed group is then assigned to that one
                // user.
                var firstGroup = availableGroups.EnumerateArray().Select(x => x.ToString()).First();
                session = _session.Clone(new ClientWebSocketWrapper());
                JsonElement groupUsers;
                try
                {
                    groupUsers = await session.FetchAvailableUsers(firstGroup).ConfigureAwait(false);
                }
                finally
                {
                    // The clone is disposed whether or not the lookup fails.
                    session.Dispose();
                }

                var usersGroups = new Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                // GetProperty throws KeyNotFoundException if the reply has no user field.
                var userProperty = groupUsers.GetProperty("user");
                usersGroups.Add(userProperty.ToString(), availableGroups.EnumerateArray().Select(x => x.ToString()));
                return usersGroups;
            }
            else
            {
                throw new System.NotSupportedException("user, availableUsers or availableGroups could not be found");
            }
        }

        /// <summary>
        /// Disposes only the shared session. Clones made by FetchAvailableUsers were already
        /// disposed inside that method.
        /// </summary>
        public void Dispose()
        {
            _session.Dispose();
        }

        /// <summary>
        /// Handlers are attached directly to the session's Error event and the client keeps no list
        /// of them, so removing one needs the same delegate.
        /// </summary>
        public event Action<Exception> Error
        {
            add
            {
                _session.Error += value;
            }
            remove
            {
                _session.Error -= value;
            }
        }

    }
}
