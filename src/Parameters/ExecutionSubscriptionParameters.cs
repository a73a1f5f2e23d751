/*
 * Execution subscription request with an optional symbolType and an untyped filter that is
 * serialized as given.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ExecutionSubscriptionParameters : BaseSubscriptionParameters
    {
        [JsonPropertyName("symbolType")]
        public string SymbolType { get; set; }

        /// <summary>
        /// Typed object, so the filter is not validated anywhere in this code.
        /// </summary>
        [JsonPropertyName("filter")]
        public object Filter { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
