/*
 * Response envelope with the same "complianceViolation" shape as the decision request.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class ComplianceViolationApprovalResponse
    {
        [JsonPropertyName("complianceViolation")]
        public ComplianceViolationApprovalParameters ComplianceViolationParameters { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
