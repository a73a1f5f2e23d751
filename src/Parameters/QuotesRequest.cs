using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class QuotesRequest
    {
        /// <summary>
        /// Nullable; QuoteRequestValidator refuses a request without a quote.
        /// </summary>
        [JsonPropertyName("quote")]
        public QuotesRequestParameters? Quote { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
