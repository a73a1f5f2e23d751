using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class QuotesRequest
    {
        /// <summary>
        /// Nullable; no validator here checks that a quote is present.
        /// </summary>
        [JsonPropertyName("quote")]
        public QuotesRequestParameters? Quote { get; set; }

        public override string ToString() => JsonSerializer.Serialize(this);
    }
}
