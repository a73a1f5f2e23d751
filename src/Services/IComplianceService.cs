/*
 * Subscribes to compliance violations for one symbol type and sends approval decisions or
 * responses. Both send methods return the raw JSON reply.
 */
using System;
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IComplianceService
    {
        /// <summary>
        /// The symbol type is passed as a bare string, not as a parameters object.
        /// </summary>
        Task<IDisposable> SubscribeViolations(string symbolType, Action<Collections.IEnumerable<JsonElement>> onUpdate);

        Task<IDisposable> SubscribeViolations(string symbolType, Action<JsonElement> onUpdate);

        Task<JsonElement> SendApprovalDecision(ComplianceViolationApprovalDecision parameters);

        Task<JsonElement> SendApprovalResponse(ComplianceViolationApprovalResponse parameters);
    }
}
