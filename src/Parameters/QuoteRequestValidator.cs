/*
 * Checks a quotes request: its quote and six of the quote's fields must be non-null, and
 * SymbolType must come from a fixed set. The argument itself must not be null, because t.Quote is
 * read without a check.
 */
using System;
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    class QuoteRequestValidator : IValidator<QuotesRequest>
    {
        public (bool, string) Validate(QuotesRequest t)
        {
            // Empty strings and empty lists pass this check; only null is rejected, and a missing
            // quote fails it as a whole.
            if (t.Quote == null || t.Quote.ClientRequestId == null || t.Quote.Symbol == null || t.Quote.Broker == null ||
                t.Quote.BrokerAccount == null || t.Quote.IncludedDealers == null || t.Quote.ExcludedDealers == null)
            {
                return (false,
                    "one or more required parameters are missing. Required parameters: [ClientRequestId, Symbol, Broker, BrokerAccount, IncludedDealers, ExcludedDealers]");
            }

            // Matching uses ToUpper, so "reuters" and "Reuters" both pass; a null SymbolType skips
            // this check.
            var validSymbolTypes = new HashSet<string> { "TALDETO","REUTERS", "CASPIAN", "BLOOMBERG" };

            if (t.Quote.SymbolType != null && !validSymbolTypes.Contains(t.Quote.SymbolType.ToUpper()))
            {
                return (false, "SymbolType is not valid.");
            }

            // A valid request returns an empty message, never null.
            return (true, string.Empty);
        }
    }
}
