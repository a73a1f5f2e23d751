/*
 * Parameters that carry a subscription id.
 */
namespace Taldeto.Oems.WebService.Parameters
{
    public interface ISubscriptionParameters
    {
        string SubscriptionId { get; set; }
    }
}
