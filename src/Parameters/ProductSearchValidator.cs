/*
 * Only a null SearchTerm fails; an empty term and any Limit, zero or negative included, pass.
 */
namespace Taldeto.Oems.WebService.Parameters
{
    internal class ProductSearchValidator : IValidator<ProductSearchParameters>
    {
        public (bool, string) Validate(ProductSearchParameters t)
        {
            if (t.SearchTerm == null)
            {
                return (false, "please provide SearchTerm.");
            }

            return (true, string.Empty);
        }
    }
}
