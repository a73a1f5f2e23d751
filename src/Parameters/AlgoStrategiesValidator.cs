/*
 * Validates a strategy-list request the same way as the algo-details check. Symbol and Broker are
 * required, and SymbolType is optional but limited to six names.
 */
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class AlgoStrategiesValidator : IValidator<AlgoStrategiesParameters>
    {
        public (bool isValid, string message) Validate(AlgoStrategiesParameters t)
        {
            // This check runs first, so a request missing Broker reports the missing-parameter
            // message even when its SymbolType is also invalid.
            if(t.Symbol == null || t.Broker == null)
            {
                return (false, "one or more required parameters are missing. Required parameters: [Symbol, Broker]");
            }

            var validSymbolTypes = new HashSet<string> { "TALDETO", "REUTERS", "CASPIAN", "BLOOMBERG", "ISIN", "SEDOL" };
            // Upper-casing makes the match case-insensitive, so "Bloomberg" and "BLOOMBERG" both
            // pass.
            if (t.SymbolType != null && !validSymbolTypes.Contains(t.SymbolType.ToUpper()))
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
