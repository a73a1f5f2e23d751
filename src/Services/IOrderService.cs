/*
 * Subscribes to order updates and drives the order lifecycle: register, send, amend, cancel and
 * manual execution, for single orders, pairs or batches. Several operations have a typed overload
 * and an untyped object overload. Every call returns the server's JSON, so callers read the fields
 * they need.
 */
using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IOrderService
    {
        Task<IDisposable> Subscribe(OrderSubscriptionParameters parameters, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(OrderSubscriptionParameters parameters, Action<JsonElement> onUpdate);

        Task<IDisposable> SubscribeDeserialized(OrderSubscriptionParameters parameters, Action<Collections.IEnumerable<OrderUpdate>> onUpdate);

        Task<IDisposable> SubscribeDeserialized(OrderSubscriptionParameters parameters, Action<OrderSubscriptionUpdate> onUpdate);

        Task<JsonElement> Register(OrderRegister parameters);

        /// <summary>
        /// Registers two orders together and returns both replies as a named tuple, First and
        /// Second, in argument order.
        /// </summary>
        Task<(JsonElement First, JsonElement Second)> RegisterPair(PairOrderRegister firstOrderParameters,
            PairOrderRegister secondOrderParameters, object pairParameters);

        /// <summary>
        /// The same without the extra pair parameters.
        /// </summary>
        Task<(JsonElement First, JsonElement Second)> RegisterPair(PairOrderRegister firstOrderParameters,
            PairOrderRegister secondOrderParameters);

        Task<JsonElement> Send(object parameters);

        /// <summary>
        /// One call that covers registration and sending; Send alone takes an untyped object.
        /// </summary>
        Task<JsonElement> RegisterAndSend(OrderRegister parameters);

        Task<JsonElement> Amend(object parameters);

        Task<JsonElement> Amend(OrderAmend parameters);

        Task<JsonElement> AmendAndSend(object parameters);

        Task<JsonElement> Cancel(object parameters);

        Task<JsonElement> Cancel(OrderCancel parameters);

        /// <summary>
        /// The action string is shared by every item in the batch.
        /// </summary>
        Task<Collections.List<JsonElement>> Batch(Collections.IList<object> parameters, string action);

        Task<Collections.List<JsonElement>> Batch(Collections.IList<OrderRegister> parameters, string action);

        Task<JsonElement> ManualExecution(object parameters);
    }
}
