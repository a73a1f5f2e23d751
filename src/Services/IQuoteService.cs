/*
 * Subscribes to quote updates and sends or cancels quote requests. A QuotesRequest is the type
 * that QuoteRequestValidator checks.
 */
using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IQuoteService
    {
        /// <summary>
        /// Both overloads return an IDisposable that ends the subscription.
        /// </summary>
        Task<IDisposable> Subscribe(QuotesSubscriptionParameters parameters,
            Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(QuotesSubscriptionParameters parameters, Action<JsonElement> onUpdate);

        Task<JsonElement> Request(QuotesRequest parameters);

        Task<JsonElement> Cancel(QuotesCancelParameters parameters);
    }
}
