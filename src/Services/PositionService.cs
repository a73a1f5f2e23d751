/*
 * Entry points for position subscriptions. Each method first runs the shared
 * PositionSubscriptionValidator and throws ValidationException on failure, then passes the
 * parameters to the injected list subscriber and returns its Task<IDisposable> unchanged. The
 * overloads differ only in the callback they accept: a raw JSON list merged with a snapshot,
 * single raw elements, deserialized PositionUpdate items, or whole PositionSubscriptionUpdate
 * messages. None of these methods is async, so a validation failure is thrown directly to the
 * caller rather than through the returned Task.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    using System;
    using System.Collections.Generic;
    using Exceptions;

    internal class PositionService : IPositionService
    {
        /// <summary>
        /// Created once per service and reused by every call. Validate reads only its argument.
        /// </summary>
        private readonly PositionSubscriptionValidator _validator = new PositionSubscriptionValidator();
        /// <summary>
        /// Typed on PositionUpdate and PositionSubscriptionUpdate, which lets one dependency serve
        /// both the raw JSON and the deserialized overloads.
        /// </summary>
        private readonly IListSubscriberDeserializer<PositionUpdate, PositionSubscriptionUpdate> _listSubscriber;

        public PositionService(IListSubscriberDeserializer<PositionUpdate, PositionSubscriptionUpdate> listSubscriber)
        {
            _listSubscriber = listSubscriber ?? throw new ArgumentNullException(nameof(listSubscriber));
        }

        /// <summary>
        /// The list-callback overload receives elements through SubscribeWithSnapshotMerge, which
        /// fits callers that keep a full list.
        /// </summary>
        public Task<IDisposable> Subscribe(PositionSubscriptionParameters parameters, Action<IEnumerable<JsonElement>> onUpdate)
        {
            var (isValid, message) = _validator.Validate(parameters);
            if (!isValid)
            {
                // Thrown before any subscription starts, so a rejected request leaves nothing to
                // dispose.
                throw new ValidationException(message);
            }
            return _listSubscriber.SubscribeWithSnapshotMerge(parameters, onUpdate);
        }

        /// <summary>
        /// The single-element callback overload routes to Subscribe, not to the snapshot-merge
        /// path.
        /// </summary>
        public Task<IDisposable> Subscribe(PositionSubscriptionParameters parameters, Action<JsonElement> onUpdate)
        {
            var (isValid, message) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }

            return _listSubscriber.Subscribe(parameters, onUpdate);
        }

        /// <summary>
        /// Takes the IList overload of SubscribeDeserialized, since a callback over IEnumerable
        /// converts to one over IList through delegate contravariance.
        /// </summary>
        public Task<IDisposable> SubscribeDeserialized(PositionSubscriptionParameters parameters, Action<IEnumerable<PositionUpdate>> onUpdate)
        {
            var (isValid, message) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }

            return _listSubscriber.SubscribeDeserialized(parameters, onUpdate);
        }

        /// <summary>
        /// Passes each whole PositionSubscriptionUpdate to the callback, rather than individual
        /// PositionUpdate items.
        /// </summary>
        public Task<IDisposable> SubscribeDeserialized(PositionSubscriptionParameters parameters, Action<PositionSubscriptionUpdate> onUpdate)
        {
            var (isValid, message) = _validator.Validate(parameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }

            return _listSubscriber.SubscribeDeserialized(parameters, onUpdate);
        }
    }
}
