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
    /// Обработчик подписки на ленты с десериализацией в провайдере.
    /// </summary>
    /// <typeparam name="T">Тип сущности записи в снепшоте.</typeparam>
    /// <typeparam name="U">Тип обновления записи.</typeparam>
    internal class ListSubscriberDeserializer<T, U>
        : ListSubscriber, IListSubscriberDeserializer<T, U>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListSubscriberDeserializer{T, U}"/> class.
        /// </summary>
        /// <param name="session">Websocket-сессия.</param>
        /// <param name="serviceName">Название сервиса, над которым выполняется запрос.</param>
        public ListSubscriberDeserializer(ISession session, string serviceName)
            : base(session, serviceName)
        {
        }

        /// <inheritdoc />
        public Task<IDisposable> SubscribeDeserialized(
            ISubscriptionParameters parameters, Action<IList<T>> onUpdate)
        {
            return Subscribe(
                parameters,
                items =>
                {
                    // Each element is deserialized as T; a null JSON item yields a null entry.
                    var data = items.Select(item => JsonSerializer.Deserialize<T>(item));
                    // ToList forces deserialization inside the callback, so a parse error throws
                    // there rather than later.
                    onUpdate(data.ToList());
                });
        }

        /// <inheritdoc />
        public Task<IDisposable> SubscribeDeserialized(
            ISubscriptionParameters parameters, Action<U> onUpdate)
        {
            // The update type U is deserialized from the whole message data, not from an item
            // array.
            return Subscribe(
                parameters, updateJson => HandleUpdate(updateJson, onUpdate));
        }

        private void HandleUpdate(JsonElement updateJson, Action<U> onUpdate)
        {
            var update = JsonSerializer.Deserialize<U>(updateJson);
            onUpdate(update);
        }
    }
}
