/*
 * Rejects the request only when TaldetoCode is null; an empty string passes this check.
 */
namespace Taldeto.Oems.WebService.Parameters
{
    internal class ProductMarketPropertiesValidator : IValidator<ProductMarketPropertiesParameters>
    {
        public (bool, string) Validate(ProductMarketPropertiesParameters t)
        {
            if (t.TaldetoCode == null)
            {
                return (false, "please provide TaldetoCode.");
            }

            return (true, string.Empty);
        }
    }
}
