/*
 * Request envelope that nests the approval parameters under a "complianceViolation" key.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ComplianceViolationApprovalDecision
    {
        /// <summary>
        /// The property name differs from its JSON key "complianceViolation"; the attribute governs
        /// serialization.
        /// </summary>
        [JsonPropertyName("complianceViolation")]
        public ComplianceViolationApprovalParameters ComplianceViolationParameters { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
