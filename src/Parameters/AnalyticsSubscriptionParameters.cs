using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class AnalyticsSubscriptionParameters : BaseSubscriptionParameters
    {
        [JsonPropertyName("symbolType")]
        public string SymbolType { get; set; }

        [JsonPropertyName("symbol")]
        public string Symbol { get; set; }

        /// <summary>
        /// StartTime and EndTime are kept as strings and are not parsed or range-checked here.
        /// </summary>
        [JsonPropertyName("startTime")]
        public string StartTime { get; set; }

        [JsonPropertyName("endTime")]
        public string EndTime { get; set; }

        /// <summary>
        /// Returns the JSON body, including the subscriptionId inherited from the base class.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
