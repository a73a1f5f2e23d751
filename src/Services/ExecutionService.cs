namespace Taldeto.Oems.WebService.Services
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;
    using Taldeto.Oems.WebService.Exceptions;
    using Taldeto.Oems.WebService.Parameters;

    /// <summary>
    /// Обработчик сервиса порученного исполнения.
    /// </summary>
    internal class ExecutionService : IExecutionService
    {
        private readonly IListSubscriber _listSubscriber;

        private readonly ExecutionSubscriptionValidator _validator = new ExecutionSubscriptionValidator();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionService"/> class.
        /// </summary>
        /// <param name="listSubscriber">Обработчик подписки на ленты.</param>
        public ExecutionService(IListSubscriber listSubscriber)
        {
            // No session is held here; executions are subscribe-only.
            _listSubscriber = listSubscriber
                              ?? throw new ArgumentNullException(nameof(listSubscriber));
        }

        /// <summary>
        /// Подписаться на обновления по порученного исполнения.
        /// </summary>
        /// <param name="parameters">Параметры подписки.</param>
        /// <param name="onUpdate">Коллбэк, которые вызывается при получении сервером обновления(всей информации).</param>
        /// <returns>Обработчик подписки.</returns>
        public Task<IDisposable> Subscribe(
            ExecutionSubscriptionParameters parameters, Action<IEnumerable<JsonElement>> onUpdate)
        {
            // Validation throws before subscribing, so a bad request never reaches the session.
            var (isValid, error) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(error!);
            }

            return _listSubscriber.SubscribeWithSnapshotMerge(
                parameters, onUpdate);
        }

        /// <summary>
        /// Подписаться на обновления по порученного исполнения.
        /// </summary>
        /// <param name="parameters">Параметры подписки.</param>
        /// <param name="onUpdate">Коллбэк, которые вызывается при получении сервером обновления.</param>
        /// <returns>Обработчик подписки.</returns>
        public Task<IDisposable> Subscribe(
            ExecutionSubscriptionParameters parameters, Action<JsonElement> onUpdate)
        {
            var (isValid, error) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(error!);
            }

            return _listSubscriber.Subscribe(
                parameters, onUpdate);
        }
    }
}
