/*
 * Declares subscriptions that deliver list data as JSON, either as whole batches or one element at
 * a time. The snapshot-merge forms also take batches, and one of them names the data to read
 * through dataName. The deserializer variant adds typed callbacks.
 */
using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Exceptions;
using Taldeto.Oems.WebService.Messages;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    interface IListSubscriber
    {
        Task<IDisposable> SubscribeWithSnapshotMerge(ISubscriptionParameters parameters, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        /// <summary>
        /// Same as the overload above, plus a dataName string.
        /// </summary>
        Task<IDisposable> SubscribeWithSnapshotMerge(
            string dataName, ISubscriptionParameters parameters, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(ISubscriptionParameters parameters, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(ISubscriptionParameters parameters, Action<JsonElement> onUpdate);
    }

    /// <summary>
    /// The typed list callback receives T items and the other callback a single U; the borrow and
    /// position service interfaces use the same pairing.
    /// </summary>
    interface IListSubscriberDeserializer<T, U> : IListSubscriber
    {
        Task<IDisposable> SubscribeDeserialized(ISubscriptionParameters parameters, Action<Collections.IList<T>> onUpdate);

        Task<IDisposable> SubscribeDeserialized(ISubscriptionParameters parameters, Action<U> onUpdate);
    }
}
