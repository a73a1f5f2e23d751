/*
 * Defines a session that is opened and then used to query users and groups, subscribe to services,
 * and send client messages. Subscribe returns an IDisposable that ends the subscription. Failures
 * outside a call are reported through the Error event.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Messages;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService
{
    interface ISession
    {
        /// <summary>
        /// Returns a session bound to the given socket.
        /// </summary>
        ISession Clone(IClientWebSocket webSocket);

        Task Open();
        Task Open(CancellationToken cancellationToken);

        Task<JsonElement> FetchAvailableUsers();
        Task<JsonElement> FetchAvailableUsers(CancellationToken cancellationToken);
        Task<JsonElement> FetchAvailableUsers(string group);
        /// <summary>
        /// Here the token comes before group, unlike the FetchAvailableGroups overload below.
        /// </summary>
        Task<JsonElement> FetchAvailableUsers(CancellationToken cancellationToken, string group);
        Task<JsonElement> FetchAvailableGroups(string user);
        Task<JsonElement> FetchAvailableGroups(string user, CancellationToken cancellationToken);

        Task<IDisposable> Subscribe(string service, ISubscriptionParameters parameters, Action<ServerMessage> onUpdate);
        Task<IDisposable> Subscribe(string service, ISubscriptionParameters parameters, Action<ServerMessage> onUpdate, CancellationToken cancellationToken);

        /// <summary>
        /// Send returns the server's reply, while SendAsync below returns no reply; the int
        /// overloads take a timeout.
        /// </summary>
        Task<ServerMessage> Send(ClientMessage clientMessage);
        Task<ServerMessage> Send(ClientMessage clientMessage, CancellationToken cancellationToken);
        Task<ServerMessage> Send(ClientMessage clientMessage, int timeout);

        Task SendAsync(ClientMessage clientMessage);
        Task SendAsync(ClientMessage clientMessage, CancellationToken cancellationToken);
        Task SendAsync(ClientMessage clientMessage, int timeout);

        /// <summary>
        /// Returns only the JSON data of the reply, not the whole ServerMessage.
        /// </summary>
        Task<JsonElement> SendRequest(string service, string action, object parameters);

        void Dispose();

        event Action<Exception> Error;
    }
}
