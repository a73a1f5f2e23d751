namespace Taldeto.Oems.WebService.Services
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Threading.Tasks;
    using Taldeto.Oems.WebService.Parameters;

    /// <summary>
    /// Обработчик сервиса compliance.
    /// </summary>
    internal class ComplianceService : IComplianceService
    {
        /// <summary>
        /// Requests use the "compliances" service name, while subscriptions use the name given to
        /// the list subscriber.
        /// </summary>
        private readonly ISession _session;

        private readonly IListSubscriber _listSubscriber;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplianceService"/> class.
        /// </summary>
        /// <param name="session">Websocket-сессия.</param>
        /// <param name="listSubscriber">Обработчик подписки на ленты.</param>
        public ComplianceService(ISession session, IListSubscriber listSubscriber)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));

            _listSubscriber = listSubscriber
                              ?? throw new ArgumentNullException(nameof(listSubscriber));
        }

        /// <summary>
        /// Подписаться на обновления по файлу нарушений.
        /// </summary>
        /// <param name="symbolType">Тип идентификатора финанструмента.</param>
        /// <param name="onUpdate">Коллбэк, которые вызывается при получении сервером обновления(всей информации).</param>
        /// <returns>Обработчик подписки.</returns>
        public Task<IDisposable> SubscribeViolations(
            string symbolType, Action<IEnumerable<JsonElement>> onUpdate)
        {
            // The data name is passed explicitly; if the subscriber's service name is
            // "compliances", the merge handler maps it to "complianceViolations" anyway.
            return _listSubscriber.SubscribeWithSnapshotMerge(
                "complianceViolations",
                new ComplianceSubscriptionParameters
                {
                    SymbolType = symbolType,
                },
                onUpdate);
        }

        /// <summary>
        /// Подписаться на обновления по файлу нарушений.
        /// </summary>
        /// <param name="symbolType">Тип идентификатора финанструмента.</param>
        /// <param name="onUpdate">Коллбэк, которые вызывается при получении сервером обновления.</param>
        /// <returns>Обработчик подписки.</returns>
        public Task<IDisposable> SubscribeViolations(
            string symbolType, Action<JsonElement> onUpdate)
        {
            // This overload hands each raw message's data to the callback without extracting the
            // violations array.
            return _listSubscriber.Subscribe(
                new ComplianceSubscriptionParameters
                {
                    SymbolType = symbolType,
                },
                onUpdate);
        }

        /// <summary>
        /// Отправить решение по заявке на нарушения допустимых лимитов.
        /// </summary>
        /// <param name="parameters">Параметры.</param>
        /// <returns>Данные ответа сервера.</returns>
        public Task<JsonElement> SendApprovalDecision(
            ComplianceViolationApprovalDecision parameters)
        {
            // The action strings contain a space and must match the server's names exactly.
            return SendRequest("approval decision", parameters);
        }

        /// <summary>
        /// Отправить ответ нарушения допустимых лимитов.
        /// </summary>
        /// <param name="parameters">Параметры.</param>
        /// <returns>Данные ответа сервера.</returns>
        public Task<JsonElement> SendApprovalResponse(
            ComplianceViolationApprovalResponse parameters)
        {
            return SendRequest("approval response", parameters);
        }

        private Task<JsonElement> SendRequest(string action, object parameters)
        {
            return _session.SendRequest("compliances", action, parameters);
        }
    }
}
