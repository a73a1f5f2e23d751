/*
 * Product search request: a nullable search term and an int Limit that reads 0 when omitted, shown
 * as JSON by ToString.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ProductSearchParameters
    {
        [JsonPropertyName("searchTerm")]
        public string? SearchTerm { get; set; }
        
        [JsonPropertyName("limit")]
        public int Limit { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
