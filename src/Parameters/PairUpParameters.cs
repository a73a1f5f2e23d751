/*
 * Request to pair up orders: strategy, broker, algorithm id and algo fields, plus legs that each
 * carry a leg name, an order id and a client order id. Unlike the other pair types, neither class
 * overrides ToString, so printing one gives the type name rather than JSON.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class PairUpParameters
    {
        [JsonPropertyName("strategy")]
        public string Strategy { get; set; }
        
        [JsonPropertyName("broker")]
        public string Broker { get; set; }
        
        [JsonPropertyName("algoId")]
        public string AlgoId { get; set; }
        
        [JsonPropertyName("algoFields")]
        public object AlgoFields { get; set; }
        
        [JsonPropertyName("orders")]
        public List<PairUpOrder> Orders { get; set; }
    }
    
    public class PairUpOrder
    {
        [JsonPropertyName("legName")]
        public string LegName { get; set; }
        
        [JsonPropertyName("orderId")]
        public string OrderId { get; set; }
        
        [JsonPropertyName("clientOrderId")]
        public string ClientOrderId { get; set; }
    }
}
