/*
 * Trading-capability subscriptions that take no caller parameters. Each overload builds a default
 * TradingCapabilitySubscriptionParameters and passes it, with the callback, to the injected list
 * subscriber. No validation is done.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    internal class TradingCapabilityService : ITradingCapabilityService
    {
        private readonly IListSubscriber _listSubscriber;

        public TradingCapabilityService(IListSubscriber listSubscriber)
        {
            _listSubscriber = listSubscriber ?? throw new ArgumentNullException(nameof(listSubscriber));
        }

        public Task<IDisposable> Subscribe(Action<IEnumerable<JsonElement>> onUpdate)
        {
            // A new parameters object is built on every call, so separate subscriptions never
            // share one instance.
            return _listSubscriber.SubscribeWithSnapshotMerge(new TradingCapabilitySubscriptionParameters(), onUpdate);
        }

        public Task<IDisposable> Subscribe(Action<JsonElement> onUpdate)
        {
            // Same request as above, but elements are delivered one at a time instead of through
            // snapshot merging.
            return _listSubscriber.Subscribe(new TradingCapabilitySubscriptionParameters(), onUpdate);
        }
    }
}
