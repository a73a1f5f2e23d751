/*
 * Optional filter nested in an order subscription request; each nullable field stays null when the
 * JSON omits it.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class OrderSubscriptionFilterParameters
    {
        [JsonPropertyName("isParent")]
        public bool? IsParent { get; set; }
    
        [JsonPropertyName("internalAccount")]
        public string? InternalAccount { get; set; }
    }
}
