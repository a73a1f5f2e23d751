/*
 * Requires a symbol, then accepts a missing symbol type or one of six known types in any letter
 * case, stopping at the first failure.
 */
using System;
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class ProductDetailsValidator : IValidator<ProductDetailsParameters>
    {
        public (bool, string) Validate(ProductDetailsParameters t)
        {
            if (t.Symbol == null)
            {
                return (false, "please provide Symbol.");
            }

            // FOREX is absent here though the subscription validators allow it, so "forex" fails
            // for product details.
            var symbolTypes = new HashSet<string>
            {
                "TALDETO",
                "REUTERS",
                "CASPIAN",
                "BLOOMBERG",
                "ISIN",
                "SEDOL"
            };

            if (t.SymbolType != null && symbolTypes.Contains(t.SymbolType.ToUpper()) == false)
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
