/*
 * Validates an execution subscription by checking only the optional SymbolType.
 */
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class ExecutionSubscriptionValidator : IValidator<ExecutionSubscriptionParameters>
    {
        public (bool isValid, string message) Validate(ExecutionSubscriptionParameters t)
        {
            // This set has seven names: the six accepted elsewhere plus FOREX, so "forex" passes
            // here but fails the other validators.
            var validSymbolTypes = new HashSet<string> { "TALDETO", "REUTERS", "CASPIAN", "BLOOMBERG", "ISIN", "SEDOL", "FOREX" };
            if (t.SymbolType != null && !validSymbolTypes.Contains(t.SymbolType.ToUpper()))
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
