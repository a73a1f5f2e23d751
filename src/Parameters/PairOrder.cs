/*
 * One leg of a pair registration: the order registration fields plus a leg name, printed as JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class PairOrder : OrderRegisterParameters
    {
        [JsonPropertyName("legName")]
        public string LegName { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
