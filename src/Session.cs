/*
 * Manages one WebSocket connection: it connects, authenticates with an OpenID Connect token from
 * the token store, and runs a background message loop that reads JSON messages and routes them.
 * Request replies are matched through _refIdToHandler, keyed by the outgoing MessageId and
 * completed when a message with that MessageReferenceId arrives. Subscription updates are matched
 * through _subscriptionKeyToHandler and run one at a time on a background worker, in queue order.
 * Open or a Fetch method must run before Send, because they start the loop that completes waiting
 * replies. Cancelling _messageLoopCts ends the loop and cancels every request still waiting for a
 * reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Taldeto.Oems.WebService.Exceptions;
using Taldeto.Oems.WebService.Messages;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService
{
    internal class Session : IDisposable, ISession
    {
        /// <summary>
        /// The receive chunk is 128 KiB; a longer message arrives over several ReceiveAsync calls,
        /// and HandleEvent joins them.
        /// </summary>
        private const int WebSocketBufferSize = 131_072;

        private readonly string _endpoint;
        private readonly string? _group;
        /// <summary>
        /// CancelSession cancels this. Cancelling it stops the message loop, cancels each Send
        /// (which links its token to this one), and makes the update worker drop queued handlers.
        /// </summary>
        private readonly CancellationTokenSource _messageLoopCts;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger<Session> _log;
        /// <summary>
        /// Maps each waiting request's MessageId to its reply handler. Send adds the entry, and it
        /// is removed when the reply arrives or in Send's finally block.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<ServerMessage>> _refIdToHandler = new();
        /// <summary>
        /// Maps each live subscription key, built as CreateSubscriptionKey(service, "update",
        /// subscriptionId), to its update handler. A duplicate key makes Subscribe throw.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<ServerMessage>> _subscriptionKeyToHandler = new();
        /// <summary>
        /// Update callbacks wait here, so the receive loop never runs subscriber code itself;
        /// ProcessUpdateHandlers drains the queue.
        /// </summary>
        private readonly ConcurrentQueue<Action> _updateHandlerQueue = new();
        private readonly ITokenStore _tokenStore;
        private readonly string? _user;
        private readonly IClientWebSocket _webSocket;
        private Task? _messageLoop;
        private readonly Action _onClosing;
        private readonly Action _onClose;
        private readonly Action<JsonElement> _onWarning;
        private readonly Action<int?, string?> _onDisconnect;
        /// <summary>
        /// True for sessions made by Clone; such sessions do not dispose the token store they
        /// share.
        /// </summary>
        private readonly bool _isCloned;
        /// <summary>
        /// The delegate is kept so that the same instance can be removed from the token store's
        /// event.
        /// </summary>
        private EventHandler<RefreshTokenResponse>? _reauthenticate;
        /// <summary>
        /// Holds 0 or 1 and is set through Interlocked.Exchange, so the Dispose body runs once. The
        /// loop reads it so that it can ignore ObjectDisposedException from Abort after disposal.
        /// </summary>
        private int _disposed;
        /// <summary>
        /// Makes the message loop raise Error at most once for a failure.
        /// </summary>
        private int _terminalErrorRaised;
        /// <summary>
        /// Holds 1 while a worker task is draining _updateHandlerQueue, so StartUpdateHandlerWorker
        /// never starts a second one alongside it.
        /// </summary>
        private int _updateHandlerWorkerRunning;
        /// <summary>
        /// Lets only one write use the socket at a time, because a WebSocket permits only one send
        /// in progress.
        /// </summary>
        private readonly SemaphoreSlim _sendSemaphore;

        /// <summary>
        /// Raised for failures that no caller is awaiting: a failed re-authentication after a token
        /// refresh, or a message loop failure.
        /// </summary>
        public event Action<Exception> Error;

        public Session(
            IClientWebSocket webSocket,
            ITokenStore tokenStore,
            string endpoint,
            string? group = null,
            string? user = null,
            ILoggerFactory loggerFactory = null!,
            Action onClosing = null!,
            Action onClose = null!,
            Action<JsonElement> onWarning = null!,
            Action<int?, string?> onDisconnect = null!,
            bool isCloned = false)
        {
            _webSocket = webSocket ?? throw new ArgumentNullException(nameof(webSocket));
            _tokenStore = tokenStore ?? throw new ArgumentNullException(nameof(tokenStore));
            _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            _group = group;
            _user = user;
            _messageLoopCts = new CancellationTokenSource();
            _loggerFactory = loggerFactory;
            // The logger factory is optional; without one, log output goes to a no-op logger.
            _log = loggerFactory?.CreateLogger<Session>() ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<Session>.Instance;
            _onClosing = onClosing;
            _onClose = onClose;
            _onWarning = onWarning;
            _onDisconnect = onDisconnect;
            _isCloned = isCloned;
            // An initial count of 1 makes this a mutex for SendAsync.
            _sendSemaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// The clone is a throwaway session, so disposing it does not call the caller's onClose.
        /// </summary>
        public ISession Clone(IClientWebSocket webSocket)
        {
            return new Session(webSocket,
                               _tokenStore,
                               _endpoint,
                               _group,
                               _user,
                               _loggerFactory,
                               _onClosing,
                               null!,
                               _onWarning,
                               _onDisconnect,
                               isCloned: true);
        }

        public Task Open()
            => Open(default);

        public async Task Open(CancellationToken cancellationToken)
        {
            try
            {
                // The order matters: the socket must be connected and the loop running before
                // Authenticate, because Authenticate waits for a reply that only the message loop
                // can deliver.
                var refreshTokenResponse = await RetrieveTokenAndConnect(cancellationToken).ConfigureAwait(false);
                await Authenticate(refreshTokenResponse, cancellationToken).ConfigureAwait(false);

                // Subscribed only after the first authentication succeeds. Each token refresh then
                // re-authenticates this socket, and failures go to Error because no caller is
                // awaiting them. The handler is kept so that Dispose, or another Open, removes it
                // from a token store that may outlive this session.
                _tokenStore.RefreshTokenResponseChanged -= _reauthenticate;
                // As an event handler this lambda is fire-and-forget, so its own catch is the only
                // place a failed re-authentication can be seen.
                _reauthenticate = async (s, e) =>
                {
                    try
                    {
                        await Authenticate(e).ConfigureAwait(false);
                    } catch (Exception ex)
                    {
                        _log.LogError(ex, "Failed to reauthenticate.");
                        Error?.Invoke(ex);
                    }
                };
                _tokenStore.RefreshTokenResponseChanged += _reauthenticate;
            } catch (Exception ex)
            {
                _log.LogError(ex, $"Failed to open the web socket connection...");
                throw;
            }
        }

        /// <summary>
        /// Shared by Open and both Fetch methods. It starts the token store, connects to _endpoint
        /// and starts the message loop on the thread pool, then returns the token response used to
        /// build the auth parameters.
        /// </summary>
        private async Task<RefreshTokenResponse> RetrieveTokenAndConnect(CancellationToken cancellationToken)
        {
            var refreshTokenResponse = await _tokenStore.Start().ConfigureAwait(false);
            _log.LogInformation("Connecting to " + _endpoint + "...");
            await _webSocket.ConnectAsync(new Uri(_endpoint), cancellationToken).ConfigureAwait(false);
            _log.LogInformation("Connected to " + _endpoint + ".");
            // The loop runs until _messageLoopCts is cancelled. Passing the same token to Task.Run
            // means a session that is already cancelled never starts the loop.
            _messageLoop = Task.Run(() => MessageLoop(_messageLoopCts.Token), _messageLoopCts.Token);

            return refreshTokenResponse;
        }

        public Task<JsonElement> FetchAvailableUsers()
            => FetchAvailableUsers(default, null);

        public Task<JsonElement> FetchAvailableUsers(string? group)
            => FetchAvailableUsers(default, group);

        public Task<JsonElement> FetchAvailableUsers(CancellationToken cancellationToken)
            => FetchAvailableUsers(cancellationToken, null);

        /// <summary>
        /// Connects like Open but sends a single auth request. It returns the reply data, or the
        /// error data when that data lists available users or groups, without setting up
        /// re-authentication.
        /// </summary>
        public async Task<JsonElement> FetchAvailableUsers(CancellationToken cancellationToken, string? group)
        {
            try
            {
                var refreshTokenResponse = await RetrieveTokenAndConnect(cancellationToken).ConfigureAwait(false);
                var request = new ClientMessage()
                {
                    Service = "auth",
                    Action = "auth",
                    MessageId = Guid.NewGuid().ToString(),
                };

                var authRequestParams = GetAuthRequestParams(refreshTokenResponse);
                // The session's user is dropped, and the group comes only from the argument: a
                // non-null group replaces _group, and null removes it.
                authRequestParams.Remove("user");

                if (group != null)
                    authRequestParams["group"] = group;
                else
                    authRequestParams.Remove("group");

                request.Params = authRequestParams;

                // Send throws ResponseErrorException for an error reply. When its data has
                // availableUsers or availableGroups, that data is returned as the result; any
                // other error reaches the outer catch, where it is logged and rethrown.
                try
                {
                    var response = await Send(request, cancellationToken).ConfigureAwait(false);
                    return response.Data;
                }
                catch (ResponseErrorException ex) when (ex.MessageData?.TryGetProperty("availableUsers", out _) == true ||
                                                        ex.MessageData?.TryGetProperty("availableGroups", out _) == true)
                {
                    return ex.MessageData.Value;
                }
            } catch (Exception ex)
            {
                _log.LogError(ex, $"Failed to retreive available users...");
                throw;
            }
        }

        public Task<JsonElement> FetchAvailableGroups(string user)
            => FetchAvailableGroups(user, default);

        public async Task<JsonElement> FetchAvailableGroups(string user, CancellationToken cancellationToken)
        {
            try
            {
                // Connects and authenticates once, as FetchAvailableUsers does, but here the
                // request is built around a given user.
                var refreshTokenResponse = await RetrieveTokenAndConnect(cancellationToken).ConfigureAwait(false);
                var request = new ClientMessage()
                {
                    Service = "auth",
                    Action = "auth",
                    MessageId = Guid.NewGuid().ToString(),
                };

                var authRequestParams = GetAuthRequestParams(refreshTokenResponse);
                // The user comes from the argument and replaces _user, and any group is removed.
                authRequestParams["user"] = user;
                authRequestParams.Remove("group");

                request.Params = authRequestParams;

                // Here an error reply counts as the answer when its data has a group or
                // availableGroups property; any other error is logged and rethrown by the outer
                // catch.
                try
                {
                    var response = await Send(request, cancellationToken).ConfigureAwait(false);
                    return response.Data;
                }
                catch (ResponseErrorException ex) when (ex.MessageData?.TryGetProperty("group", out _) == true ||
                                                        ex.MessageData?.TryGetProperty("availableGroups", out _) == true)
                {
                    return ex.MessageData.Value;
                }
            } catch (Exception ex)
            {
                _log.LogError(ex, $"Failed to retreive available groups...");
                throw;
            }
        }

        /// <summary>
        /// Returns a mutable dictionary so that the Fetch methods can change user and group
        /// afterwards. Example: the access-token flow with group "g" and no user gives authMethod,
        /// accessToken, group "g" and version, where version is the assembly's informational
        /// version prefixed with "DotNet/".
        /// </summary>
        private IDictionary<string, string?> GetAuthRequestParams(RefreshTokenResponse refreshTokenResponse)
        {
            var version = Assembly.GetExecutingAssembly()
                              .GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            var authRequestParams = new Dictionary<string, string?>()
            {
                { "authMethod", "openIdConnect" },
            };

            // Exactly one token field is sent, and the token store's flow decides which one.
            if (_tokenStore.IsAccessTokenFlow())
                authRequestParams.Add("accessToken", refreshTokenResponse.AccessToken);
            else
                authRequestParams.Add("idToken", refreshTokenResponse.IdToken);

            if (_group != null)
                authRequestParams.Add("group", _group);

            if (_user != null)
                authRequestParams.Add("user", _user);

            if (version != null)
                authRequestParams.Add("version", "DotNet/" + version);

            return authRequestParams;
        }

        /// <summary>
        /// Used for the first login in Open and for every token refresh. With the default token,
        /// the wait ends only when the reply arrives or the session is cancelled.
        /// </summary>
        private async Task Authenticate(
            RefreshTokenResponse refreshTokenResponse,
            CancellationToken cancellationToken = default)
        {
            var request = new ClientMessage()
            {
                Service = "auth",
                Action = "auth",
                MessageId = Guid.NewGuid().ToString(),
            };

            var authRequestParams = GetAuthRequestParams(refreshTokenResponse);
            request.Params = authRequestParams;

            var response = await Send(request, cancellationToken).ConfigureAwait(false);
            response.ThrowIfErrorStatus();
            _log.LogInformation("Successfully authenticated.");
        }

        public Task<IDisposable> Subscribe(string service, ISubscriptionParameters parameters, Action<ServerMessage> onUpdate)
            => Subscribe(service, parameters, onUpdate, default);

        /// <summary>
        /// Sends a subscribe request with the caller's parameters and returns a handle that
        /// unsubscribes when disposed.
        /// </summary>
        public async Task<IDisposable> Subscribe(
            string service,
            ISubscriptionParameters parameters,
            Action<ServerMessage> onUpdate,
            CancellationToken cancellationToken)
        {
            var request = new ClientMessage()
            {
                Service = service,
                Action = "subscribe",
                Params = parameters,
                MessageId = Guid.NewGuid().ToString(),
            };

            var subscriptionId = parameters.SubscriptionId;
            // SubscriptionId must be set. The key uses the event name "update", so it matches the
            // key HandleUpdateEvent builds for incoming updates.
            var key = CreateSubscriptionKey(service, "update", subscriptionId!);

            // The handler is registered before the request is sent, so updates that arrive as soon
            // as the server accepts the subscription find it. If the send or the reply fails, the
            // catch removes the registration again.
            if (!_subscriptionKeyToHandler.TryAdd(key, onUpdate))
                throw new InvalidOperationException("Duplicate subscription id.");

            try
            {
                _ = await Send(request, cancellationToken).ConfigureAwait(false);

                // Disposing the returned object calls Unsubscribe for this service and
                // subscription id; Unsubscribe catches and logs its own failures.
                return new Disposable(() => Unsubscribe(service, subscriptionId));
            }
            catch
            {
                _subscriptionKeyToHandler.TryRemove(key, out _);
                throw;
            }
        }

        private async Task Unsubscribe(string service, string subscriptionId)
        {
            var key = CreateSubscriptionKey(service, "update", subscriptionId);

            var unsubscribeRequest = new ClientMessage()
            {
                Service = service,
                Action = "unsubscribe",
                Params = new Dictionary<string, string>()
                {
                    ["subscriptionId"] = subscriptionId,
                },
            };

            // The local handler is removed only after the server confirms. If the reply times out
            // (the 5 second default of Send) or fails, the handler stays registered and updates
            // keep reaching it.
            try
            {
                await Send(unsubscribeRequest).ConfigureAwait(false);
                _subscriptionKeyToHandler.TryRemove(key, out _);
            }
            catch (OperationCanceledException)
            {
                _log.LogWarning("Unsubscribe request timed out or was cancelled for {Service} subscription {SubscriptionId}; the local handler remains active.",
                                service,
                                subscriptionId);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to unsubscribe {Service} subscription {SubscriptionId}; the local handler remains active.",
                              service,
                              subscriptionId);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Waits at most 5 seconds for the reply.
        /// </summary>
        public async Task<ServerMessage> Send(ClientMessage clientMessage)
        {
            using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));

            return await Send(clientMessage, cancellationTokenSource.Token).ConfigureAwait(false);
        }

        public async Task<ServerMessage> Send(ClientMessage clientMessage, CancellationToken cancellationToken)
        {
            // Linking to _messageLoopCts means that a close frame, a loop failure or Dispose
            // cancels every request still waiting here.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _messageLoopCts.Token);
            var requestToken = linkedCts.Token;

            // Continuations run asynchronously, so the message loop thread that calls TrySetResult
            // does not run the caller's code inline.
            var tcs = new TaskCompletionSource<ServerMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The reply handler is registered under MessageId before sending, so even a very fast
            // reply finds it; HandleNonUpdateEvent invokes it when the matching MessageReferenceId
            // arrives.
            if (!_refIdToHandler.TryAdd(clientMessage.MessageId!, (response) => tcs.TrySetResult(response)))
                throw new InvalidOperationException("Duplicate message id.");

            try
            {
                await SendAsync(clientMessage, requestToken).ConfigureAwait(false);

                // This is registered after the send. If the token is already cancelled, the
                // callback runs at once and the await throws TaskCanceledException.
                using var registration = requestToken.Register(() => tcs.TrySetCanceled());
                var response = await tcs.Task.ConfigureAwait(false);
                // Error replies become exceptions here, so every Send overload returns only
                // successful responses.
                response.ThrowIfErrorStatus();
                return response;
            }
            finally
            {
                // Runs whether the reply arrived, the wait was cancelled or the send threw; if
                // HandleNonUpdateEvent has already removed the entry, this does nothing.
                _refIdToHandler.TryRemove(clientMessage.MessageId!, out _);
            }
        }

        /// <summary>
        /// timeout is in milliseconds.
        /// </summary>
        public async Task<ServerMessage> Send(ClientMessage clientMessage, int timeout)
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);

            return await Send(clientMessage, cancellationTokenSource.Token).ConfigureAwait(false);
        }

        public Task SendAsync(ClientMessage clientMessage)
            => SendAsync(clientMessage, CancellationToken.None);

        public async Task SendAsync(ClientMessage clientMessage, CancellationToken cancellationToken)
        {
            // Null properties are left out of the JSON.
            var json = JsonSerializer.Serialize(clientMessage, new JsonSerializerOptions()
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            });
            // Auth messages are logged only as service/action, which keeps their tokens out of the
            // log.
            if (clientMessage.Service == "auth")
                _log.LogInformation(">> " + clientMessage.Service + "/" + clientMessage.Action);
            else
                _log.LogInformation(">> " + json);
            var buffer = Encoding.UTF8.GetBytes(json);
            var segment = new ArraySegment<byte>(buffer);

            // Serialization happens outside the lock. Each write is one whole message
            // (endOfMessage true), so concurrent messages never interleave on the socket.
            await _sendSemaphore.WaitAsync(cancellationToken);
            try
            {
                await _webSocket.SendAsync(segment, WebSocketMessageType.Text, true, cancellationToken);
            }
            finally
            {
                _sendSemaphore.Release();
            }
        }

        /// <summary>
        /// timeout is in milliseconds.
        /// </summary>
        public Task SendAsync(ClientMessage clientMessage, int timeout)
            => SendAsync(clientMessage, new CancellationTokenSource(timeout).Token);

        /// <summary>
        /// The general request path that services such as AlgoDefinitionService use: it sends with
        /// the 5 second default and returns only the Data of a successful reply.
        /// </summary>
        public async Task<JsonElement> SendRequest(string service, string action, object parameters)
        {
            var clientMessage = new ClientMessage()
            {
                Service = service,
                Action = action,
                Params = parameters,
            };

            var response = await Send(clientMessage).ConfigureAwait(false);
            response.ThrowIfErrorStatus();

            return response.Data;
        }

        private async Task MessageLoop(CancellationToken cancellationToken)
        {
            try
            {
                // Each HandleEvent call reads and dispatches one whole message. After a close
                // frame, HandleEvent cancels the session, so the loop exits here without an error.
                while (!cancellationToken.IsCancellationRequested)
                    await HandleEvent(cancellationToken).ConfigureAwait(false);
            } catch (OperationCanceledException)
            {
                // Cancellation during a receive, for example after Dispose, ends the loop without
                // raising Error.
                _log.LogInformation("Message loop was cancelled.");
            } catch (Exception ex)
            {
                // Any other failure, such as a socket error or an unreadable message, shuts the
                // session down: waiting requests are cancelled, the socket is aborted and Error is
                // raised once.
                CancelSession();
                try
                {
                    // Abort can meet a socket that Dispose has already disposed; only that case is
                    // ignored.
                    _webSocket.Abort();
                } catch (ObjectDisposedException) when (Volatile.Read(ref _disposed) != 0)
                {
                }
                _log.LogError(ex, "Failed to handle messages.");
                if (Interlocked.Exchange(ref _terminalErrorRaised, 1) == 0)
                    Error?.Invoke(ex);
            }
        }

        private async Task HandleEvent(CancellationToken cancellationToken)
        {
            // A new buffer and stream are made for each message, and chunks are appended until
            // EndOfMessage. A 300 KiB message, for example, takes at least three receives of up to
            // 128 KiB each.
            var buffer = new ArraySegment<byte>(new byte[WebSocketBufferSize]);
            var memoryStream = new System.IO.MemoryStream(WebSocketBufferSize);
            WebSocketReceiveResult result;

            do
            {
                result = await _webSocket.ReceiveAsync(buffer, cancellationToken).ConfigureAwait(false);
                if (result == null)
                    throw new InvalidMessageException("Received null result from websocket.");

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // Nothing more can arrive, so the session is cancelled and the socket aborted,
                    // as on a failure, but the loop ends without an error.
                    CancelSession();
                    _webSocket.Abort();
                    HandleCloseEvent(result);
                    return;
                }

                // Only data from text frames is collected into the stream.
                if (result.MessageType == WebSocketMessageType.Text && buffer.Array != null)
                    memoryStream.Write(buffer.Array, 0, result.Count);
            } while (!result.EndOfMessage);

            var messageBytes = memoryStream.ToArray();
            // A message that cannot be read as a ServerMessage throws here and ends the loop
            // through MessageLoop's catch.
            var serverMessage = JsonSerializer.Deserialize<ServerMessage>(messageBytes)!;

            // Update traffic is logged only at Debug level, and the JSON string is built only when
            // it will actually be logged.
            if (_log.IsEnabled(LogLevel.Debug) || serverMessage.Event != "update")
            {
                var json = Encoding.UTF8.GetString(messageBytes);
                if (serverMessage.Event == "update")
                    _log.LogDebug("<< " + json);
                else
                    _log.LogInformation("<< " + json);
            }

            // Messages are routed by Event: update goes to subscription handlers, shutdown and
            // warning go to the constructor's callbacks, and any other event is treated as a reply
            // to a request.
            if (serverMessage.Event == "update")
                HandleUpdateEvent(serverMessage);
            else if (serverMessage.Event == "shutdown")
                HandleShutDownEvent(serverMessage);
            else if (serverMessage.Event == "warning")
                HandleWarningEvent(serverMessage);
            else
                HandleNonUpdateEvent(serverMessage);
        }

        private void HandleNonUpdateEvent(ServerMessage serverMessage)
        {
            // TryRemove is used instead of TryGetValue, so each request takes at most one reply; a
            // later message with the same reference id is only logged.
            if (!_refIdToHandler.TryRemove(serverMessage.MessageReferenceId!, out var handler))
            {
                _log.LogWarning("Unable to find a handler for message {MessageReferenceId}.", serverMessage.MessageReferenceId);
                return;
            }

            // A failing reply handler is logged here, so it cannot stop the message loop.
            try
            {
                handler(serverMessage);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to handle message {MessageReferenceId} for {Service}/{Event}.",
                              serverMessage.MessageReferenceId, serverMessage.Service, serverMessage.Event);
            }
        }

        private void HandleUpdateEvent(ServerMessage message)
        {
            // Params must be a JsonElement with a string subscriptionId; otherwise the cast or
            // GetProperty throws, and MessageLoop treats that as a failure.
            var subscriptionParams = (JsonElement) message.Params!;
            var subscriptionId = subscriptionParams.GetProperty("subscriptionId").GetString()!;
            // Example: service "svc" with subscription id "s1" gives the key "svc-update-s1",
            // which is the key Subscribe registered.
            var subscriptionKey = CreateSubscriptionKey(message.Service!, message.Event!, subscriptionId);

            // Updates for unknown or already removed subscriptions are dropped, with only a Debug
            // log entry.
            if (!_subscriptionKeyToHandler.TryGetValue(subscriptionKey, out var handler))
            {
                _log.LogDebug("Unable to find a handler for {Service}/{Event} subscription {SubscriptionId}.",
                              message.Service, message.Event, subscriptionId);
                return;
            }

            // The handler found now is captured, so a queued update still runs after its
            // subscription is removed, unless the session has been cancelled by then.
            _updateHandlerQueue.Enqueue(() =>
            {
                try
                {
                    handler(message);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, $"The handler for the subscription {subscriptionId} failed.");
                }
            });
            StartUpdateHandlerWorker();
        }

        private void StartUpdateHandlerWorker()
        {
            // The flag changes from 0 to 1 only for the caller that starts a worker; other callers
            // rely on the running worker to drain their item.
            if (Interlocked.CompareExchange(ref _updateHandlerWorkerRunning, 1, 0) == 0)
                _ = Task.Run(ProcessUpdateHandlers);
        }

        private void ProcessUpdateHandlers()
        {
            while (true)
            {
                while (_updateHandlerQueue.TryDequeue(out var handler))
                {
                    // After cancellation, queued handlers are dequeued and discarded instead of
                    // being run.
                    if (!_messageLoopCts.IsCancellationRequested)
                        handler();
                }

                // The flag is cleared before the queue is checked again. Without this, an item
                // enqueued after the drain, whose StartUpdateHandlerWorker still saw the flag set,
                // would be left with no worker.
                Interlocked.Exchange(ref _updateHandlerWorkerRunning, 0);

                if (_updateHandlerQueue.IsEmpty)
                    break;

                // If the queue has refilled, this worker takes the flag back and drains again,
                // unless a newly started worker has already taken it.
                if (Interlocked.CompareExchange(ref _updateHandlerWorkerRunning, 1, 0) != 0)
                    break;
            }
        }

        private void HandleShutDownEvent(ServerMessage message)
        {
            // A shutdown notice only calls onClosing; the socket stays open until a close frame
            // arrives or Dispose runs.
            _log.LogInformation("shutdown....");
            _onClosing?.Invoke();
        }

        private void HandleWarningEvent(ServerMessage message)
        {
            _log.LogWarning($"Warning received from the server: {message}");
            // Only the Data part of the message is passed to onWarning.
            _onWarning?.Invoke(message.Data);
        }

        private void HandleCloseEvent(WebSocketReceiveResult result)
        {
            // CloseStatus is null when the close frame carried no code, so onDisconnect can
            // receive a null code; the reason can be null as well.
            var closeCode = result.CloseStatus == null ? (int?) null : (int) (result.CloseStatus.Value);
            var closeReason = result.CloseStatusDescription;

            _log.LogInformation($"The server closed the connection. Code: {closeCode}, reason: {closeReason}");

            _onDisconnect?.Invoke(closeCode, closeReason);
        }

        private string CreateSubscriptionKey(string service, string event_, string subscriptionId)
        {
            return service + "-" + event_ + "-" + subscriptionId;
        }

        private void CancelSession()
        {
            // After the first cancellation, later calls do nothing.
            if (!_messageLoopCts.IsCancellationRequested)
                _messageLoopCts.Cancel();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call with disposing true tears the session down; later calls return
            // at once.
            if (!disposing || Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            // Cancelling comes first, so the loop stops and waiting requests end as cancelled
            // before the handler maps are cleared.
            CancelSession();
            // Removing the handler stops token refreshes from re-authenticating this disposed
            // socket.
            _tokenStore.RefreshTokenResponseChanged -= _reauthenticate;
            _refIdToHandler.Clear();
            _subscriptionKeyToHandler.Clear();
            _onClose?.Invoke();
            _webSocket?.Dispose();

            // A clone shares its parent's token store, so only a session that is not a clone
            // disposes the store.
            if (!_isCloned)
                _tokenStore.Dispose();
        }

    }
}
