/*
 * Request for a product's market properties, keyed by a single nullable code and printed as JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ProductMarketPropertiesParameters
    {
        [JsonPropertyName("taldetoCode")]
        public string? TaldetoCode { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
