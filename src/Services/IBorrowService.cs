/*
 * Subscribes to borrow updates as raw JSON or as typed objects, and creates borrow orders singly
 * or in batches.
 */
using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IBorrowService
    {
        Task<IDisposable> Subscribe(BorrowSubscriptionParameters parameters, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(BorrowSubscriptionParameters parameters, Action<JsonElement> onUpdate);

        /// <summary>
        /// The typed overloads hand over BorrowUpdate items or a whole BorrowSubscriptionUpdate,
        /// instead of JsonElement.
        /// </summary>
        Task<IDisposable> SubscribeDeserialized(BorrowSubscriptionParameters parameters, Action<Collections.IEnumerable<BorrowUpdate>> onUpdate);

        Task<IDisposable> SubscribeDeserialized(BorrowSubscriptionParameters parameters, Action<BorrowSubscriptionUpdate> onUpdate);

        Task<JsonElement> Create(BorrowOrderCreate parameters);

        /// <summary>
        /// The action string applies to every order in the list; the result is a list of JSON
        /// elements.
        /// </summary>
        Task<Collections.List<JsonElement>> Batch(Collections.IList<BorrowOrderCreate> parameters, string action);
    }
}
