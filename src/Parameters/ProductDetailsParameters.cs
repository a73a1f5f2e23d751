/*
 * Request for one product's details: a symbol and an optional symbol type, both nullable, with
 * ToString returning their JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ProductDetailsParameters
    {
        [JsonPropertyName("symbol")]
        public string? Symbol { get; set; }
        
        [JsonPropertyName("symbolType")]
        public string? SymbolType { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
