/*
 * Checks an order subscription request: an absent symbol type is accepted, and a present one must
 * match one of seven known types regardless of letter case.
 */
using System;
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class OrderSubscriptionValidator : IValidator<OrderSubscriptionParameters>
    {
        public (bool, string) Validate(OrderSubscriptionParameters t)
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

            // ToUpper makes the match case-insensitive, so "reuters" passes; any other text
            // returns the failure tuple.
            if (t.SymbolType != null && symbolTypes.Contains(t.SymbolType.ToUpper()) == false)
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
