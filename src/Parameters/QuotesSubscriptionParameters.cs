/*
 * Subscription parameters for quotes, adding a free-form filter object.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class QuotesSubscriptionParameters : BaseSubscriptionParameters
    {
        [JsonPropertyName("filter")]
        public object Filter { get; set; }

        public override string ToString()
        {
            // The type is inferred as QuotesSubscriptionParameters, so inherited properties are
            // written too.
            return System.Text.Json.JsonSerializer.Serialize(this);
        }
    }
}
