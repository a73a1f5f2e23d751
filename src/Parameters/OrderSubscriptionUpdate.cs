/*
 * One batch for order subscribers: a nullable list of order updates and an IsComplete flag that
 * reads false when the JSON omits it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class OrderSubscriptionUpdate
    {
        [JsonPropertyName("orders")]
        public System.Collections.Generic.IList<OrderUpdate>? Orders { get; set; }
        
        [JsonPropertyName("isComplete")]
        public bool IsComplete { get; set; }
    }
}
