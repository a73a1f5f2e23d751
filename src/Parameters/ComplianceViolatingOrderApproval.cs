/*
 * Links one order id to the compliance decision made for it within an approval.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ComplianceViolatingOrderApproval
    {
        [JsonPropertyName("orderId")]
        public string OrderId { get; set; }

        [JsonPropertyName("decision")]
        public ComplianceDecision Decision { get; set; }
    }
}
