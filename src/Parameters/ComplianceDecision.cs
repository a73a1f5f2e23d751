/*
 * One compliance decision, recording who decided, when and with what status. All three fields are
 * plain strings.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ComplianceDecision
    {
        [JsonPropertyName("decisionMaker")]
        public string DecisionMaker { get; set; }

        /// <summary>
        /// Kept as a string, so no date parsing or format check happens here.
        /// </summary>
        [JsonPropertyName("decisionTime")]
        public string DecisionTime { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }
    }
}
