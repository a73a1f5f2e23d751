/*
 * Details of approving one compliance violation: the violation id, senior and user comments, and a
 * per-order decision list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ComplianceViolationApprovalParameters
    {
        [JsonPropertyName("complianceViolationId")]
        public string ComplianceViolationId { get; set; }

        [JsonPropertyName("seniorComment")]
        public string SeniorComment { get; set; }

        [JsonPropertyName("userComment")]
        public string UserComment { get; set; }

        /// <summary>
        /// The JSON key is "complianceViolatingOrders", while the C# property is
        /// ComplianceViolationOrders. Renaming either does not change the other.
        /// </summary>
        [JsonPropertyName("complianceViolatingOrders")]
        public IEnumerable<ComplianceViolatingOrderApproval> ComplianceViolationOrders { get; set; }
    }
}
