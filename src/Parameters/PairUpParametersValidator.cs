/*
 * Checks only that a pair-up request has an order list with at least two legs; strategy, broker
 * and the legs' contents pass unchecked.
 */
using System;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class PairUpParametersValidator: IValidator<PairUpParameters>
    {
        public (bool, string) Validate(PairUpParameters t)
        {
            if (t.Orders == null ||t.Orders.Count < 2)
            {
                return (false, "PairUp must contain at least two legs in the orders list.");
            }
            
            return (true, string.Empty);
        }
    }
}
