/*
 * Subscribes to execution updates, with a callback per batch of elements or per element.
 */
using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IExecutionService
    {
        Task<IDisposable> Subscribe(ExecutionSubscriptionParameters parameters, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(ExecutionSubscriptionParameters parameters, Action<JsonElement> onUpdate);
    }
}
