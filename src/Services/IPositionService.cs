/*
 * Subscribes to position updates, as raw JSON or as typed PositionUpdate and
 * PositionSubscriptionUpdate objects.
 */
using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IPositionService
    {
        Task<IDisposable> Subscribe(PositionSubscriptionParameters parameters, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(PositionSubscriptionParameters parameters, Action<JsonElement> onUpdate);

        /// <summary>
        /// The batch callback receives PositionUpdate items, while the overload below receives one
        /// PositionSubscriptionUpdate.
        /// </summary>
        Task<IDisposable> SubscribeDeserialized(PositionSubscriptionParameters parameters, Action<Collections.IEnumerable<PositionUpdate>> onUpdate);

        Task<IDisposable> SubscribeDeserialized(PositionSubscriptionParameters parameters, Action<PositionSubscriptionUpdate> onUpdate);
    }
}
