/*
 * Accepts a pair registration only when all five top-level fields are present and the order list
 * has at least two legs, checked in that order.
 */
using System;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class PairRegisterParametersValidator: IValidator<PairRegisterParameters>
    {
        public (bool, string) Validate(PairRegisterParameters t)
        {
            if (t.AlgoId == null ||
                t.Broker == null ||
                t.Strategy == null ||
                t.AlgoFields == null ||
                t.Orders == null)
            {
                return (false, "one or more required parameters are missing. Required parameters: [AlgoId, Broker, Strategy, AlgoFields, Orders]");
            }

            // Reached only after Orders proved non-null; one leg fails, two or more pass.
            if (t.Orders.Count < 2)
            {
                return (false, "Not enough pair legs");
            }

            return (true, string.Empty);
        }
    }
}
