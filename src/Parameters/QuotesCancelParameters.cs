/*
 * Quote cancel request carrying a request id and a client request id, both nullable, with ToString
 * returning the JSON form.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class QuotesCancelParameters
    {
        [JsonPropertyName("requestId")]
        public string? RequestId { get; set; }
        
        [JsonPropertyName("clientRequestId")]
        public string? ClientRequestId { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
