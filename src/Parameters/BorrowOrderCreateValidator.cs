/*
 * Validates borrow-order creation, either one order or a batch. A single order needs six non-null
 * fields and one of six symbol types. A batch also needs every ClientOrderId to be distinct.
 */
using System.Collections.Generic;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class BorrowOrderCreateValidator : IValidator<BorrowOrderCreate>
    {
        public (bool isValid, string message) Validate(BorrowOrderCreate t)
        {
            var validSymbolTypes = new HashSet<string> { "TALDETO", "REUTERS", "CASPIAN", "BLOOMBERG", "ISIN", "SEDOL" };

            // Reads t.Order without a null check, so callers must set Order. Empty strings pass
            // this test, because only null counts as missing.
            if(t.Order.ClientOrderId == null || 
               t.Order.Symbol == null || 
               t.Order.SymbolType == null || 
               t.Order.Broker == null || 
               t.Order.PrimeBroker == null || 
               t.Order.BrokerAccount == null)
            {
                return (false, "one or more required parameters are missing. Required parameters: [ClientOrderId, Symbol, SymbolType, Broker, PrimeBroker, BrokerAccount]");
            }

            // SymbolType is known to be non-null here, since the previous check requires it.
            if (!validSymbolTypes.Contains(t.Order.SymbolType.ToUpper()))
            {
                return (false, "SymbolType is not valid.");
            }

            return (true, string.Empty);
        }

        public (bool isValid, string message) ValidateBatch(IList<BorrowOrderCreate> orders)
        {
            // Collects ids to detect duplicates. A HashSet ignores a repeated Add, so duplicates
            // shrink its count.
            HashSet<string> clientIds = new HashSet<string>();
            foreach (BorrowOrderCreate order in orders)
            {
                // Stops at the first invalid order and returns its message, so later orders are
                // not checked.
                var (isValid, message) = Validate(order);
                if (!isValid)
                {
                    return (isValid, message);
                }
                clientIds.Add(order.Order.ClientOrderId);
            }
            // For three orders where two share ClientOrderId "A", the set holds 2 ids, 2≠3 gives
            // false. An empty list gives 0==0, which is valid. The message is returned even on
            // success, so callers must test the flag.
            return (orders.Count == clientIds.Count, "ClientOrderId must be unique");
        }
    }
}
