/*
 * Routes list subscriptions through the websocket session under one fixed service name, and turns
 * each server message into a callback. The list overloads read an array out of the message data
 * under a key. The single-element overload passes the whole data object instead. The
 * snapshot-merge path keeps a buffer for each subscription so that a snapshot split across several
 * messages reaches the callback as one list.
 */
namespace Taldeto.Oems.WebService.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using System.Threading.Tasks;
    using Taldeto.Oems.WebService.Messages;
    using Taldeto.Oems.WebService.Parameters;

    /// <summary>
    /// Обработчик подписки на ленты.
    /// </summary>
    internal class ListSubscriber : IListSubscriber
    {
        private readonly ISession _session;

        /// <summary>
        /// Both the target of every session subscription and, unless a separate data name is given,
        /// the key used to read items from message data.
        /// </summary>
        private readonly string _serviceName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListSubscriber"/> class.
        /// </summary>
        /// <param name="session">Websocket-сессия.</param>
        /// <param name="serviceName">Название сервиса, над которым выполняется запрос.</param>
        public ListSubscriber(ISession session, string serviceName)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));

            _serviceName = serviceName
                           ?? throw new ArgumentNullException(nameof(serviceName));
        }

        /// <inheritdoc />
        public Task<IDisposable> SubscribeWithSnapshotMerge(
            ISubscriptionParameters parameters, Action<IEnumerable<JsonElement>> onUpdate)
        {
            // Uses the service name as the data key; ExtractItems may remap it.
            return SubscribeWithSnapshotMerge(_serviceName, parameters, onUpdate);
        }

        /// <inheritdoc />
        public Task<IDisposable> SubscribeWithSnapshotMerge(
            string dataName,
            ISubscriptionParameters parameters,
            Action<IEnumerable<JsonElement>> onUpdate)
        {
            // A new buffer is created for each call and captured only by that subscription's
            // handler, so partial snapshots of separate subscriptions never mix.
            var buf = new List<JsonElement>();
            // The subscription always targets _serviceName; dataName only chooses which property
            // of the message data is read.
            return _session.Subscribe(
                _serviceName,
                parameters,
                x => HandleUpdateWithSnapshotMerge(buf, x, dataName, onUpdate));
        }

        /// <inheritdoc />
        public Task<IDisposable> Subscribe(
            ISubscriptionParameters parameters, Action<IEnumerable<JsonElement>> onUpdate)
        {
            // The service name picks the data key, mapped in ExtractItems where the two differ.
            return _session.Subscribe(
                _serviceName,
                parameters,
                x => HandleUpdate(x, _serviceName, onUpdate));
        }

        /// <inheritdoc />
        public Task<IDisposable> Subscribe(
            ISubscriptionParameters parameters, Action<JsonElement> onUpdate)
        {
            return _session.Subscribe(
                _serviceName,
                parameters,
                x => HandleUpdate(x, onUpdate));
        }

        /// <summary>
        /// Two service names are remapped to their data keys. GetProperty throws
        /// KeyNotFoundException if the key is absent, and EnumerateArray throws if the value is not
        /// an array.
        /// </summary>
        private static IEnumerable<JsonElement> ExtractItems(ServerMessage message, string key)
        {
            if (key == "borrow")
            {
                key = "orders";
            }
            else if (key == "compliances")
            {
                key = "complianceViolations";
            }
            var items = message.Data;
            items = items.GetProperty(key);
            return items.EnumerateArray();
        }

        private static void HandleUpdateWithSnapshotMerge(
            List<JsonElement> buf,
            ServerMessage message,
            string dataName,
            Action<IEnumerable<JsonElement>> onUpdate)
        {
            var items = ExtractItems(message, dataName);

            // Example: pages of 2 items (isComplete false), 3 items (false), then 1 item (true)
            // produce a single callback with 6 items.
            if (message.Data.TryGetProperty("isComplete", out var isCompleteElement))
            {
                if (isCompleteElement.GetBoolean())
                {
                    if (buf.Any())
                    {
                        buf.AddRange(items);
                        // The callback gets a copy, because the buffer is cleared right after;
                        // passing buf itself would leave the callback with an emptied list.
                        onUpdate(buf.ToList());
                        buf.Clear();
                    }
                    else
                    {
                        // A snapshot that arrives in one message goes straight through without
                        // buffering.
                        onUpdate(items);
                    }
                }
                else
                {
                    buf.AddRange(items);
                }
            }
            else
            {
                // Messages without isComplete are delivered at once and leave any buffered items
                // untouched.
                onUpdate(items);
            }
        }

        private static void HandleUpdate(
            ServerMessage message, string dataName, Action<IEnumerable<JsonElement>> onUpdate)
        {
            var items = ExtractItems(message, dataName);
            onUpdate(items);
        }

        private static void HandleUpdate(
            ServerMessage message, Action<JsonElement> onUpdate)
        {
            // No extraction: the callback receives the entire data object.
            onUpdate(message.Data);
        }
    }
}
