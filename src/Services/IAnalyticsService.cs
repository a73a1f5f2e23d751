/*
 * Subscribes to analytics updates, either one callback per batch of elements or one callback per
 * element.
 */
using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IAnalyticsService
    {
        /// <summary>
        /// The returned IDisposable ends the subscription.
        /// </summary>
        Task<IDisposable> Subscribe(AnalyticsSubscriptionParameters parameters, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(AnalyticsSubscriptionParameters parameters, Action<JsonElement> onUpdate);
    }
}
