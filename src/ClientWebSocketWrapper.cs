/*
 * Implements IClientWebSocket by passing every member's arguments unchanged to one ClientWebSocket
 * made in the constructor and returning that call's task as is. The wrapper adds no state,
 * locking, retries or error handling of its own, so all behaviour, including exceptions and
 * cancellation, comes from the framework socket.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Taldeto.Oems.WebService
{
    class ClientWebSocketWrapper : IClientWebSocket
    {
        readonly ClientWebSocket _ws;

        public ClientWebSocketWrapper()
        {
            _ws = new ClientWebSocket();
        }

        public void Dispose()
        {
            _ws.Dispose();
        }

        public void Abort()
        {
            _ws.Abort();
        }

        public Task CloseAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken)
        {
            return _ws.CloseAsync(closeStatus, statusDescription, cancellationToken);
        }

        public Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string? statusDescription, CancellationToken cancellationToken)
        {
            return _ws.CloseOutputAsync(closeStatus, statusDescription, cancellationToken);
        }

        /// <summary>
        /// A ClientWebSocket accepts ConnectAsync only once, and _ws is readonly, so connecting
        /// again needs a new wrapper.
        /// </summary>
        public Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
        {
            return _ws.ConnectAsync(uri, cancellationToken);
        }

        public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        {
            return _ws.ReceiveAsync(buffer, cancellationToken);
        }

        public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
        {
            return _ws.SendAsync(buffer, messageType, endOfMessage, cancellationToken);
        }
    }

}
