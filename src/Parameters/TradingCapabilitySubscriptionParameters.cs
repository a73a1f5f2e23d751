/*
 * Uses the base subscription parameters and adds no fields.
 */
namespace Taldeto.Oems.WebService.Parameters
{
    public class TradingCapabilitySubscriptionParameters : BaseSubscriptionParameters
    {

    }
}
