/*
 * Request to cancel a pair: a list of legs, each with a leg name, a client order id and an order
 * id; both types return their JSON form from ToString.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class PairCancelOrder
    {
        [JsonPropertyName("legName")]
        public string LegName { get; set; }
        
        [JsonPropertyName("clientOrderId")]
        public string ClientOrderId { get; set; }
        
        [JsonPropertyName("orderId")]
        public string OrderId { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
    
    public class PairCancelParameters
    {
        /// <summary>
        /// PairCancelParametersValidator rejects a null list or one with fewer than two entries.
        /// </summary>
        [JsonPropertyName("orders")]
        public List<PairCancelOrder> Orders { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
