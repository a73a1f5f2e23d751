/*
 * Accepts an analytics subscription only when Symbol and StartTime are present and any given
 * SymbolType is one of six names. EndTime is optional.
 */
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class AnalyticsSubscriptionValidator : IValidator<AnalyticsSubscriptionParameters>
    {
        public (bool isValid, string message) Validate(AnalyticsSubscriptionParameters t)
        {
            var validSymbolTypes = new HashSet<string> { "TALDETO", "REUTERS", "CASPIAN", "BLOOMBERG", "ISIN", "SEDOL" };

            // A missing EndTime is allowed, and nothing checks that EndTime falls after StartTime.
            if (t.Symbol == null || t.StartTime == null)
            {
                return (false, "one or more required parameters are missing. Required parameters: [Symbol, StartTime]");
            }

            // Runs only after the required fields pass. "reuters" upper-cases to "REUTERS" and is
            // accepted.
            if (t.SymbolType != null && !validSymbolTypes.Contains(t.SymbolType.ToUpper()))
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
