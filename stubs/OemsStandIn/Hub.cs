// Stand-in websocket side of the web service: auth, request and reply, subscriptions and updates.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace OemsStandIn
{
    /// <summary>
    /// A refusal becomes a reply with a non-zero status code and, where given, data.
    /// </summary>
    public class Refusal : Exception
    {
        public Refusal(int code, string message, JsonNode data = null) : base(message)
        {
            Code = code;
            Data = data;
        }

        public int Code { get; }

        public new JsonNode Data { get; }

        /// <summary>
        /// The named object parameter, or a refusal when it is missing.
        /// </summary>
        public static JsonObject Required(JsonObject parameters, string name)
        {
            return parameters[name] as JsonObject ?? throw new Refusal(400, $"Missing parameter '{name}'");
        }
    }

    /// <summary>
    /// A subscription topic: the data key its lists go under, the rows of its snapshot for the
    /// subscription's parameters, and the row, if any, a change sends to that subscription.
    /// </summary>
    public record Feed(string Key, Func<JsonObject, IEnumerable<JsonNode>> Snapshot, Func<JsonObject, JsonNode, JsonNode> Live);

    public class Connection
    {
        private readonly WebSocket _socket;
        private readonly SemaphoreSlim _sendLock = new(1);

        public Connection(WebSocket socket)
        {
            _socket = socket;
        }

        public JsonObject Client { get; set; }

        public ConcurrentDictionary<string, (string Service, JsonObject Parameters)> Subscriptions { get; } = new();

        /// <summary>
        /// One send at a time; a peer that has gone away is not an error here.
        /// </summary>
        public async Task Send(JsonNode message)
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_socket.State == WebSocketState.Open)
                    await _socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public async Task Close(int code, string reason)
        {
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_socket.State == WebSocketState.Open)
                    await _socket.CloseOutputAsync((WebSocketCloseStatus)code, reason, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                _sendLock.Release();
            }
        }
    }

    public class Hub
    {
        private readonly JsonObject _data;
        private readonly Tokens _tokens;
        private readonly ConcurrentDictionary<Connection, bool> _connections = new();
        private readonly Dictionary<string, Func<JsonObject, List<(string Feed, JsonNode Item)>, JsonNode>> _handlers = new();
        private readonly Dictionary<string, Feed> _feeds = new();

        /// <summary>
        /// Held while a request reads or changes the store, and while a change is turned into rows.
        /// </summary>
        private readonly object _gate = new();

        public Hub(JsonObject data, Tokens tokens)
        {
            _data = data;
            _tokens = tokens;
        }

        /// <summary>
        /// A handler returns the reply's data and lists the changes to publish to the feeds.
        /// </summary>
        public void Handle(string service, string action, Func<JsonObject, List<(string Feed, JsonNode Item)>, JsonNode> handler)
        {
            _handlers[service + "/" + action] = handler;
        }

        public void AddFeed(string service, Feed feed)
        {
            _feeds[service] = feed;
        }

        public async Task Run(WebSocket socket)
        {
            var connection = new Connection(socket);
            _connections[connection] = true;
            try
            {
                while (true)
                {
                    var message = await Receive(socket).ConfigureAwait(false);
                    if (message == null)
                        break;
                    await Dispatch(connection, message).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException)
            {
                // The client went away without a close handshake, as a disposed session does.
            }
            finally
            {
                _connections.TryRemove(connection, out _);
            }
        }

        public Task Broadcast(JsonObject message)
        {
            return Task.WhenAll(_connections.Keys.Select(x => x.Send(message.DeepClone())));
        }

        public Task CloseAll(int code, string reason)
        {
            return Task.WhenAll(_connections.Keys.Select(x => x.Close(code, reason)));
        }

        private static async Task<JsonObject> Receive(WebSocket socket)
        {
            var buffer = new byte[65536];
            using var stream = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                stream.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);

            return JsonNode.Parse(stream.ToArray())!.AsObject();
        }

        private async Task Dispatch(Connection connection, JsonObject message)
        {
            var service = (string)message["service"];
            var action = (string)message["action"];
            var parameters = message["params"] as JsonObject ?? new JsonObject();
            var changes = new List<(string Feed, JsonNode Item)>();
            List<JsonNode> snapshot = null;
            var status = new JsonObject { ["code"] = 0, ["message"] = "OK" };
            JsonNode data = new JsonObject();

            try
            {
                if (service == "auth" && action == "auth")
                {
                    data = Authenticate(connection, parameters);
                }
                else if (connection.Client == null)
                {
                    throw new Refusal(401, "Not authenticated.");
                }
                else if (action == "subscribe" && _feeds.TryGetValue(service, out var feed))
                {
                    var subscriptionId = (string)parameters["subscriptionId"] ?? throw new Refusal(400, "Missing parameter 'subscriptionId'");
                    lock (_gate)
                        snapshot = feed.Snapshot(parameters).Select(x => x.DeepClone()).ToList();
                    if (!connection.Subscriptions.TryAdd(subscriptionId, (service, parameters)))
                        throw new Refusal(409, "Duplicate subscription id.");
                }
                else if (action == "unsubscribe" && _feeds.ContainsKey(service))
                {
                    if (!connection.Subscriptions.TryRemove((string)parameters["subscriptionId"] ?? "", out _))
                        throw new Refusal(404, "Unknown subscription.");
                }
                else if (_handlers.TryGetValue(service + "/" + action, out var handler))
                {
                    lock (_gate)
                        data = handler(parameters, changes)?.DeepClone() ?? new JsonObject();
                }
                else
                {
                    throw new Refusal(404, $"Unknown action '{action}'");
                }
            }
            catch (Refusal refusal)
            {
                status = new JsonObject { ["code"] = refusal.Code, ["message"] = refusal.Message };
                data = refusal.Data ?? new JsonObject();
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is KeyNotFoundException)
            {
                // Parameters of the wrong shape.
                status = new JsonObject { ["code"] = 400, ["message"] = ex.Message };
            }

            await connection.Send(new JsonObject
            {
                ["messageReferenceId"] = (string)message["messageId"],
                ["service"] = service,
                ["event"] = action,
                ["status"] = status,
                ["data"] = data,
            }).ConfigureAwait(false);

            if (snapshot != null)
                await SendSnapshot(connection, service, parameters, snapshot).ConfigureAwait(false);

            foreach (var (feed, item) in changes)
                await Publish(feed, item).ConfigureAwait(false);
        }

        /// <summary>
        /// Pages of the data file's pageSize, each with isComplete false but the last.
        /// </summary>
        private async Task SendSnapshot(Connection connection, string service, JsonObject parameters, List<JsonNode> rows)
        {
            var pageSize = (int)_data["pageSize"]!;
            var pages = Math.Max(1, (rows.Count + pageSize - 1) / pageSize);
            for (var page = 0; page < pages; page++)
            {
                var items = new JsonArray(rows.Skip(page * pageSize).Take(pageSize).ToArray());
                await connection.Send(Update(service, (string)parameters["subscriptionId"], items, page == pages - 1)).ConfigureAwait(false);
            }
        }

        private async Task Publish(string service, JsonNode item)
        {
            var feed = _feeds[service];
            var updates = new List<(Connection, JsonNode)>();
            lock (_gate)
            {
                foreach (var connection in _connections.Keys)
                {
                    foreach (var (subscriptionId, subscription) in connection.Subscriptions.Where(x => x.Value.Service == service))
                    {
                        var row = feed.Live(subscription.Parameters, item);
                        if (row != null)
                            updates.Add((connection, Update(service, subscriptionId, new JsonArray(row.DeepClone()), null)));
                    }
                }
            }

            foreach (var (connection, update) in updates)
                await connection.Send(update).ConfigureAwait(false);
        }

        private JsonObject Update(string service, string subscriptionId, JsonArray items, bool? isComplete)
        {
            var data = new JsonObject { [_feeds[service].Key] = items };
            if (isComplete != null)
                data["isComplete"] = isComplete.Value;
            return new JsonObject
            {
                ["service"] = service,
                ["event"] = "update",
                ["params"] = new JsonObject { ["subscriptionId"] = subscriptionId },
                ["data"] = data,
            };
        }

        /// <summary>
        /// The token must be one the token endpoint issued and not expired; then the user and group
        /// are settled against the client's users, or the choices are sent back.
        /// </summary>
        private JsonNode Authenticate(Connection connection, JsonObject parameters)
        {
            if ((string)parameters["authMethod"] != "openIdConnect")
                throw new Refusal(400, "Invalid parameter value 'authMethod'");

            var clientId = _tokens.ClientOf((string)parameters["accessToken"], "access") ?? _tokens.ClientOf((string)parameters["idToken"], "id");
            if (clientId == null)
                throw new Refusal(401, "The token is not valid or has expired.");

            var client = _tokens.FindClient(clientId);
            var users = client["users"]!.AsObject().ToDictionary(x => x.Key, x => x.Value!.AsArray().Select(g => (string)g).ToList());
            var user = (string)parameters["user"];
            var group = (string)parameters["group"];

            if (user != null && !users.ContainsKey(user))
                throw new Refusal(403, $"Unknown user '{user}'");

            if (user != null && group != null)
            {
                if (!users[user].Contains(group))
                    throw new Refusal(403, $"User '{user}' is not in group '{group}'");
            }
            else if (group != null)
            {
                var inGroup = users.Where(x => x.Value.Contains(group)).Select(x => x.Key).ToList();
                if (inGroup.Count == 0)
                    throw new Refusal(403, $"Unknown group '{group}'");
                if (inGroup.Count > 1)
                    throw new Refusal(300, "Choose a user.", new JsonObject { ["availableUsers"] = Strings(inGroup) });
                user = inGroup[0];
            }
            else
            {
                if (user == null && users.Count > 1)
                    throw new Refusal(300, "Choose a user.", new JsonObject { ["availableUsers"] = Strings(users.Keys) });
                user ??= users.Keys.Single();
                if (users[user].Count > 1)
                    throw new Refusal(300, "Choose a group.", new JsonObject { ["availableGroups"] = Strings(users[user]) });
                group = users[user][0];
            }

            connection.Client = client;
            return new JsonObject { ["user"] = user, ["group"] = group };
        }

        private static JsonArray Strings(IEnumerable<string> values)
        {
            return new JsonArray(values.Select(x => (JsonNode)x).ToArray());
        }
    }
}
