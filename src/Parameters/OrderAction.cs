/*
 * Generic envelope that places any OrderActionParameters subtype under an "order" key. ToString
 * returns its JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class OrderAction<T> where T : OrderActionParameters
    {
        [JsonPropertyName("order")]
        public T Order { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
