/*
 * Validates a borrow subscription. It only checks SymbolType, and the filter is never examined.
 */
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class BorrowSubscriptionValidator : IValidator<BorrowSubscriptionParameters>
    {
        public (bool isValid, string message) Validate(BorrowSubscriptionParameters t)
        {
            var validSymbolTypes = new HashSet<string> { "TALDETO", "REUTERS", "CASPIAN", "BLOOMBERG", "ISIN", "SEDOL" };
            // Null means no symbol type was given and is accepted. Otherwise the upper-cased value
            // must be in the set, so "sedol" passes.
            if (t.SymbolType != null && !validSymbolTypes.Contains(t.SymbolType.ToUpper()))
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
