/*
 * Declares socket operations with the same signatures as System.Net.WebSockets.ClientWebSocket,
 * plus IDisposable, so code can use any object that provides these members in place of that class.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Taldeto.Oems.WebService
{
    interface IClientWebSocket : IDisposable
    {
        void Abort();
        Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);
        /// <summary>
        /// On ClientWebSocket this sends the close frame without waiting for the peer's close,
        /// unlike CloseAsync.
        /// </summary>
        Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);
        Task ConnectAsync(Uri uri, CancellationToken cancellationToken);
        Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);
        Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);
    }
}
