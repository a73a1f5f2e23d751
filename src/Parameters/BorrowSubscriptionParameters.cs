/*
 * Borrow subscription request with an optional symbolType and an untyped filter. ToString
 * serializes the whole request, including its subscriptionId.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class BorrowSubscriptionParameters : BaseSubscriptionParameters
    {
        [JsonPropertyName("symbolType")]
        public string SymbolType { get; set; }

        /// <summary>
        /// Typed object, so any filter shape is passed through without inspection.
        /// </summary>
        [JsonPropertyName("filter")]
        public object Filter { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
