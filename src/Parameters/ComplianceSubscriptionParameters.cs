/*
 * Compliance subscription request, carrying only an optional symbolType besides the inherited
 * subscriptionId.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ComplianceSubscriptionParameters : BaseSubscriptionParameters
    {
        [JsonPropertyName("symbolType")]
        public string SymbolType { get; set; }

        /// <summary>
        /// Serializes the request, including the generated subscriptionId.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
