/*
 * Carries an order subscription request: the base subscription fields plus an optional symbol type
 * and nested filter, with ToString returning the object serialized as JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    /// <summary>
    /// Order subscription message
    /// </summary>
    public class OrderSubscriptionParameters : BaseSubscriptionParameters
    {
        [JsonPropertyName("symbolType")]
        public string? SymbolType { get; set; }
        
        [JsonPropertyName("filter")]
        public OrderSubscriptionFilterParameters? Filter { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
