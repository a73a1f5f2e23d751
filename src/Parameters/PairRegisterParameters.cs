/*
 * Request to register a pair: algorithm id, broker, strategy, free-form algo fields and the list
 * of leg orders, with ToString returning the JSON form.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class PairRegisterParameters
    {
        [JsonPropertyName("algoId")]
        public string AlgoId { get; set; }
        
        [JsonPropertyName("broker")]
        public string Broker { get; set; }
        
        [JsonPropertyName("strategy")]
        public string Strategy { get; set; }
        
        /// <summary>
        /// As object it deserializes to a JsonElement, so any JSON shape is kept as sent.
        /// </summary>
        [JsonPropertyName("algoFields")]
        public object AlgoFields{ get; set; }
        
        [JsonPropertyName("orders")]
        public List<PairOrder> Orders { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
