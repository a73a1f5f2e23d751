/*
 * Quote requests and subscriptions. Request and Cancel are validated and then sent through the
 * session under the "quotes" area, throwing ValidationException on failure. Both Subscribe
 * overloads pass their parameters straight to the list subscriber without any validation. They
 * differ only in callback shape: a list merged with the snapshot, or single elements.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    using System;
    using Exceptions;

    internal class QuoteService : IQuoteService
    {
        private readonly ISession _session;
        /// <summary>
        /// An untyped list subscriber, so callbacks only ever receive raw JSON elements.
        /// </summary>
        private readonly IListSubscriber _listSubscriber;
        private readonly QuoteCancelValidator _quoteCancelValidator = new QuoteCancelValidator();
        private readonly QuoteRequestValidator _quoteRequestValidator = new QuoteRequestValidator();

        public QuoteService(ISession session, IListSubscriber listSubscriber)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _listSubscriber = listSubscriber ?? throw new ArgumentNullException(nameof(listSubscriber));
        }

        public Task<JsonElement> Request(QuotesRequest parameters)
        {
            // Throws synchronously, because the method is not async and the request is never sent.
            var (isValid, message) = _quoteRequestValidator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }
            return SendRequest("request", parameters);
        }

        /// <summary>
        /// Unlike Request and Cancel, no validator runs here, so any parameters reach the
        /// subscriber.
        /// </summary>
        public Task<IDisposable> Subscribe(QuotesSubscriptionParameters parameters, Action<IEnumerable<JsonElement>> onUpdate)
        {
            return _listSubscriber.SubscribeWithSnapshotMerge(parameters, onUpdate);
        }

        /// <summary>
        /// Delivers one element per callback invocation instead of a merged list.
        /// </summary>
        public Task<IDisposable> Subscribe(QuotesSubscriptionParameters parameters, Action<JsonElement> onUpdate)
        {
            return _listSubscriber.Subscribe(parameters, onUpdate);
        }

        public Task<JsonElement> Cancel(QuotesCancelParameters parameters)
        {
            var (isValid, message) = _quoteCancelValidator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }
            return SendRequest("cancel", parameters);
        }

        private Task<JsonElement> SendRequest(string action, object parameters)
        {
            // Every quote action goes to the "quotes" area, with the action string picking the
            // operation.
            return _session.SendRequest("quotes", action, parameters);
        }
    }
}
