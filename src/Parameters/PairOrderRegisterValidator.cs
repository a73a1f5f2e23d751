/*
 * Validates the single order inside a pair registration in two ways: Validate for a plain order,
 * and ValidateAtdl, which also demands the two ATDL fields. Both run the same sequence and stop at
 * the first failure, returning false with its message, or true with an empty string: required
 * fields, then symbol type, then side, then the optional condition.
 */
using System;
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class PairOrderRegisterValidator : IValidator<PairOrderRegister>
    {
        public (bool, string) Validate(PairOrderRegister t)
        {
            // Nulls are checked first so the later ToUpper and set lookups never touch a null
            // SymbolType or Side.
            if (t.Order.ClientOrderId == null ||
                t.Order.Symbol == null ||
                t.Order.SymbolType == null ||
                t.Order.Side == null ||
                t.Order.Broker == null ||
                t.Order.BrokerAccount == null)
            {
                return (false, "One or more required parameters are missing. Required parameters: [ClientOrderId, Symbol, SymbolType, Side, Broker, BrokerAccount]");
            }

            // Only REUTERS is accepted here, case-insensitively: "Reuters" passes, "ISIN" fails.
            if (t.Order.SymbolType.ToUpper() != "REUTERS")
            {
                return (false, "SymbolType is not valid.");
            }

            var sides = new HashSet<string>
            {
                "BUY",
                "SELL",
                "BTC",
                "SHORT",
                "SSE",
                "MARGIN"
            };

            // Unlike SymbolType, Side is matched exactly, so "buy" is rejected while "BUY" passes.
            if (!sides.Contains(t.Order.Side))
            {
                return (false, "Side is not valid.");
            }
            
            var conditions = new HashSet<string>
            {
                "NORMAL",
                "WORKED",
                "OPEN",
                "CLOSE",
                "FUNARI",
                "FOK",
                "IOC"
            };

            // A missing Condition is allowed; a given one must match one of seven upper-case
            // values exactly.
            if (t.Order.Condition != null && !conditions.Contains(t.Order.Condition))
            {
                return (false, "Condition is not valid.");
            }

            return (true, string.Empty);
        }
        
        /// <summary>
        /// Same checks as Validate, except the missing-field test also covers WorkATDLDescription
        /// and WorkBrkSpecATDL; its side and condition sets are separate copies of those in
        /// Validate, so editing one method's sets leaves the other unchanged.
        /// </summary>
        public (bool, string) ValidateAtdl(PairOrderRegister t)
        {
            if (t.Order.ClientOrderId == null ||
                t.Order.Symbol == null ||
                t.Order.SymbolType == null ||
                t.Order.Side == null ||
                t.Order.Broker == null ||
                t.Order.BrokerAccount == null ||
                t.Order.WorkATDLDescription == null ||
                t.Order.WorkBrkSpecATDL == null)
            {
                return (false, "One or more required parameters are missing. Required parameters: [ClientOrderId, Symbol, SymbolType, Side, Broker, BrokerAccount, WorkATDLDescription, WorkBrkSpecATDL]");
            }

            if (t.Order.SymbolType.ToUpper() != "REUTERS")
            {
                return (false, "SymbolType is not valid.");
            }

            var sides = new HashSet<string>
            {
                "BUY",
                "SELL",
                "BTC",
                "SHORT",
                "SSE",
                "MARGIN"
            };

            if (!sides.Contains(t.Order.Side))
            {
                return (false, "Side is not valid.");
            }
            
            var conditions = new HashSet<string>
            {
                "NORMAL",
                "WORKED",
                "OPEN",
                "CLOSE",
                "FUNARI",
                "FOK",
                "IOC"
            };

            if (t.Order.Condition != null && !conditions.Contains(t.Order.Condition))
            {
                return (false, "Condition is not valid.");
            }

            return (true, string.Empty);
        }
    }
}
