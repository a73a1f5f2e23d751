/*
 * Checks an algo-details request before it is sent. Symbol and Broker must both be non-null, and a
 * non-null SymbolType must upper-case to one of six accepted names. A null SymbolType skips that
 * check.
 */
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class AlgoDetailsValidator : IValidator<AlgoDetailsParameters>
    {
        public (bool isValid, string message) Validate(AlgoDetailsParameters t)
        {
            if(t.Symbol == null || t.Broker == null)
            {
                return (false, "one or more required parameters are missing. Required parameters: [Symbol, Broker]");
            }

            // The set is built on each call. The upper-cased comparison makes "isin" pass as
            // "ISIN", while an unlisted name is rejected with a fixed message.
            var validSymbolTypes = new HashSet<string> { "TALDETO", "REUTERS", "CASPIAN", "BLOOMBERG", "ISIN", "SEDOL" };
            if (t.SymbolType != null && !validSymbolTypes.Contains(t.SymbolType.ToUpper()))
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
