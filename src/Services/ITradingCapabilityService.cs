using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    /// <summary>
    /// Subscribes to trading-capability updates, taking only a callback and no parameters.
    /// </summary>
    public interface ITradingCapabilityService
    {
        Task<IDisposable> Subscribe(Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> Subscribe(Action<JsonElement> onUpdate);
    }
}
