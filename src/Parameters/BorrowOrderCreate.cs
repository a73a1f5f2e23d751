/*
 * Wraps one borrow order under an "order" key. ToString yields JSON shaped like {"order":{...}}.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class BorrowOrderCreate
    {
        [JsonPropertyName("order")]
        public BorrowCreateParameters Order { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
