/*
 * Checks a position subscription request with the same rule as for orders: no symbol type passes,
 * and a given one must match one of seven types case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class PositionSubscriptionValidator : IValidator<PositionSubscriptionParameters>
    {
        public (bool, string) Validate(PositionSubscriptionParameters t)
        {
            var symbolTypes = new HashSet<string>
            {
                "TALDETO",
                "REUTERS",
                "CASPIAN",
                "BLOOMBERG",
                "ISIN",
                "SEDOL",
                "FOREX"
            };

            // For example "bloomberg" becomes "BLOOMBERG" and passes, while an unknown type
            // returns the failure tuple.
            if (t.SymbolType != null && symbolTypes.Contains(t.SymbolType.ToUpper()) == false)
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
