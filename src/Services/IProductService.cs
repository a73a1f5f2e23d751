/*
 * Searches products and reads market properties or the details of one product.
 */
using Collections = System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IProductService
    {
        /// <summary>
        /// Search returns a list of elements; the other two calls return a single JSON value.
        /// </summary>
        Task<Collections.IList<JsonElement>> GenericSearch(ProductSearchParameters productSearchParameters);

        Task<JsonElement> GetMarketProperties(ProductMarketPropertiesParameters productMarketPropertiesParameters);

        Task<JsonElement> GetProductDetails(ProductDetailsParameters productDetailsParameters);
    }
}
