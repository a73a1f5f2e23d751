/*
 * Accepts a pair cancel only when its order list exists and holds at least two legs; the null
 * check comes first so Count is never read on null.
 */
using System;

namespace Taldeto.Oems.WebService.Parameters
{
    internal class PairCancelParametersValidator :IValidator<PairCancelParameters>
    {
        public (bool, string) Validate(PairCancelParameters t)
        {
            if (t.Orders == null || t.Orders.Count < 2)
            {
                return (false, "Not enough pair legs");
            }

            return (true, string.Empty);
        }
    }
}
