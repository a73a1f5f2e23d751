/*
 * Adds an optional symbol type, a list of grouping keys and an untyped filter to the base
 * subscription fields; the filter deserializes to a JsonElement of any shape, and ToString gives
 * the JSON text.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    /// <summary>
    /// Position subscription message
    /// </summary>
    public class PositionSubscriptionParameters : BaseSubscriptionParameters
    {
        [JsonPropertyName("symbolType")]
        public string? SymbolType { get; set; }
        
        [JsonPropertyName("groupBy")]
        public IList<string>? GroupBy { get; set; }
        
        [JsonPropertyName("filter")]
        public object? Filter { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
