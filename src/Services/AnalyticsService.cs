/*
 * Checks analytics subscription parameters and passes them to the list subscriber. It offers two
 * callback shapes: one takes a sequence of elements per update, and one takes a single element.
 * Both overloads throw ValidationException before anything is subscribed when the parameters fail.
 * Both return the subscriber's IDisposable task without changing it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Exceptions;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    internal class AnalyticsService : IAnalyticsService
    {
        private readonly IListSubscriber _listSubscriber;
        private readonly AnalyticsSubscriptionValidator _validator = new AnalyticsSubscriptionValidator();

        public AnalyticsService(IListSubscriber listSubscriber)
        {
            _listSubscriber = listSubscriber ?? throw new ArgumentNullException(nameof(listSubscriber));
        }

        public Task<IDisposable> Subscribe(AnalyticsSubscriptionParameters parameters,
                                           Action<IEnumerable<JsonElement>> onUpdate)
        {
            var (isValid, validationMessage) = _validator.Validate(parameters);
            if (!isValid)
                throw new ValidationException(validationMessage);

            // Takes the snapshot-merge path of the list subscriber, whose callback receives a
            // sequence of JsonElement values on each update.
            return _listSubscriber.SubscribeWithSnapshotMerge(parameters, onUpdate);
        }

        public Task<IDisposable> Subscribe(AnalyticsSubscriptionParameters parameters,
                                           Action<JsonElement> onUpdate)
        {
            var (isValid, validationMessage) = _validator.Validate(parameters);
            if (!isValid)
                throw new ValidationException(validationMessage);

            // Takes the plain subscribe path, whose callback receives one JsonElement at a time.
            return _listSubscriber.Subscribe(parameters, onUpdate);
        }
    }
}
