namespace Taldeto.Oems.WebService.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;
    using Taldeto.Oems.WebService.Exceptions;
    using Taldeto.Oems.WebService.Parameters;

    /// <summary>
    /// Обработчик сервиса borrow.
    /// </summary>
    internal class BorrowService : IBorrowService
    {
        /// <summary>
        /// Requests from this service go to the "borrow" service name; subscriptions go through the
        /// list subscriber instead.
        /// </summary>
        private readonly ISession _session;

        private readonly IListSubscriberDeserializer<BorrowUpdate, BorrowSubscriptionUpdate> _listSubscriber;

        /// <summary>
        /// Validators are created per service instance and hold no injected dependencies.
        /// </summary>
        private readonly BorrowSubscriptionValidator _validator = new BorrowSubscriptionValidator();

        private readonly BorrowOrderCreateValidator _createValidator = new BorrowOrderCreateValidator();

        /// <summary>
        /// Initializes a new instance of the <see cref="BorrowService"/> class.
        /// </summary>
        /// <param name="session">Websocket-сессия.</param>
        /// <param name="listSubscriber">Обработчик подписки на ленты.</param>
        public BorrowService(ISession session, IListSubscriberDeserializer<BorrowUpdate, BorrowSubscriptionUpdate> listSubscriber)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));

            _listSubscriber = listSubscriber
                              ?? throw new ArgumentNullException(nameof(listSubscriber));
        }

        /// <summary>
        /// Подписаться на обновления по лентам.
        /// </summary>
        /// <param name="parameters">Параметры подписки.</param>
        /// <param name="onUpdate">Коллбэк, которые вызывается при получении сервером обновления(всей информации).</param>
        /// <returns>Обработчик подписки.</returns>
        public Task<IDisposable> Subscribe(
            BorrowSubscriptionParameters parameters, Action<IEnumerable<JsonElement>> onUpdate)
        {
            // Every subscribe overload validates before touching the session, so invalid
            // parameters throw ValidationException and no subscription is opened.
            var (isValid, error) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(error!);
            }

            // Snapshot pages are buffered and delivered as one list once the server marks the
            // snapshot complete.
            return _listSubscriber.SubscribeWithSnapshotMerge(
                parameters, onUpdate);
        }

        /// <summary>
        /// Подписаться на обновления по лентам.
        /// </summary>
        /// <param name="parameters">Параметры подписки.</param>
        /// <param name="onUpdate">Коллбэк, которые вызывается при получении сервером обновления.</param>
        /// <returns>Обработчик подписки.</returns>
        public Task<IDisposable> Subscribe(
            BorrowSubscriptionParameters parameters, Action<JsonElement> onUpdate)
        {
            var (isValid, error) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(error!);
            }

            return _listSubscriber.Subscribe(
                parameters, onUpdate);
        }

        /// <summary>
        /// Подписаться на обновления по лентам.
        /// С десериализацией в провайдере.
        /// </summary>
        /// <param name="parameters">Параметры подписки.</param>
        /// <param name="onUpdate">Коллбэк, которые вызывается при получении сервером обновления(отдельной записи).</param>
        /// <returns>Обработчик подписки.</returns>
        public Task<IDisposable> SubscribeDeserialized(
            BorrowSubscriptionParameters parameters, Action<BorrowSubscriptionUpdate> onUpdate)
        {
            var (isValid, error) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(error!);
            }

            return _listSubscriber.SubscribeDeserialized(
                parameters, onUpdate);
        }

        /// <summary>
        /// Подписаться на обновления по лентам.
        /// С десериализацией в провайдере.
        /// </summary>
        /// <param name="parameters">Параметры подписки.</param>
        /// <param name="onUpdate">Коллбэк, которые вызывается при получении сервером обновления(всей информации).</param>
        /// <returns>Обработчик подписки.</returns>
        public Task<IDisposable> SubscribeDeserialized(
            BorrowSubscriptionParameters parameters, Action<IEnumerable<BorrowUpdate>> onUpdate)
        {
            var (isValid, error) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(error!);
            }

            return _listSubscriber.SubscribeDeserialized(
                parameters, onUpdate);
        }

        /// <summary>
        /// Создать заявку на привлечение.
        /// </summary>
        /// <param name="parameters">Параметры создания.</param>
        /// <returns>Данные ответа сервера.</returns>
        public Task<JsonElement> Create(BorrowOrderCreate parameters)
        {
            // Validation runs synchronously, so an invalid order throws before any task is
            // returned rather than as a faulted task.
            var (isValid, error) = _createValidator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(error!);
            }

            return SendRequest("create", parameters);
        }

        /// <summary>
        /// Создать заявки на привлечение синхронно.
        /// </summary>
        /// <param name="parameters">Параметры создания.</param>
        /// <param name="action">Действие.</param>
        /// <returns>Данные ответа сервера.</returns>
        public async Task<List<JsonElement>> Batch(IList<BorrowOrderCreate> parameters, string action)
        {
            // Only "create" is accepted; any other action, or null, throws before validation or
            // sending.
            var methodDictionary = new Dictionary<string, Func<BorrowOrderCreate, Task<JsonElement>>>
            {
                { "create", Create },
            };

            var tasks = new List<Task<JsonElement>>();
            IEnumerable<AggregateException>? aggregateExceptions = null;
            var errorItems = new List<JsonElement>();

            if (action == null || !methodDictionary.TryGetValue(action, out var actionToSendMessage))
            {
                throw new OemsWebServiceException("Invalid action.");
            }

            // The whole batch is validated up front, so one invalid item rejects the batch and
            // nothing is sent.
            var (isValid, error) = _createValidator.ValidateBatch(parameters);
            if (!isValid)
            {
                throw new ValidationException(error!);
            }

            // Requests are started one after another without awaiting, so they run concurrently
            // and the server may see them in any order.
            foreach (var parameter in parameters)
            {
                try
                {
                    // A synchronous throw from the action, such as a per-item ValidationException,
                    // is turned into an error item instead of stopping the batch.
                    tasks.Add(actionToSendMessage(parameter));
                }
                catch (Exception ex)
                {
                    var errorItem = JsonSerializer.SerializeToElement(ex.Message);
                    errorItems.Add(errorItem);
                }
            }

            try
            {
                // WhenAll waits for every task even if some fail, so successful responses are
                // still collected below.
                await Task.WhenAll(tasks);
            }
            catch (Exception)
            {
                // This query is lazy and is read only after WhenAll has finished, so every faulted
                // task is already final.
                aggregateExceptions = tasks.Where(t => t.Exception != null).Select(t => t.Exception!);
            }

            // Cancelled tasks are neither completed nor faulted, so they add no item to the
            // result.
            var tasksResult = tasks
                .Where(t => t.Status == TaskStatus.RanToCompletion)
                .Select(t => t.Result)
                .ToArray();
            if (aggregateExceptions != null)
            {
                foreach (var item in aggregateExceptions)
                {
                    // An AggregateException message wraps the inner message, so the stored text
                    // differs from the synchronous-error case.
                    var errorItem = JsonSerializer.SerializeToElement(item.Message);
                    errorItems.Add(errorItem);
                }
            }

            // Results come successes first, then errors, so positions do not match the input
            // order; with empty input the list is empty.
            var items = tasksResult.ToList();
            foreach (var item in errorItems)
            {
                items.Add(item);
            }

            return items;
        }

        private Task<JsonElement> SendRequest(string action, object parameters)
        {
            return _session.SendRequest("borrow", action, parameters);
        }
    }
}
