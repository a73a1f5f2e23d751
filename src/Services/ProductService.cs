/*
 * Product lookups sent through the session under the "product" area. Each public method validates
 * its parameters with its own validator and throws ValidationException on failure before sending.
 * Search unpacks the response's "products" array into a list, while the market-properties and
 * details calls return the raw response element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    using System;
    using Exceptions;

    internal class ProductService : IProductService
    {
        private readonly ISession _session;
        /// <summary>
        /// Three separate validators are created per service instance, one for each request kind.
        /// </summary>
        private readonly ProductSearchValidator _searchValidator = new ProductSearchValidator();
        private readonly ProductMarketPropertiesValidator _mktPropsValidator = new ProductMarketPropertiesValidator();
        private readonly ProductDetailsValidator _detailsValidator = new ProductDetailsValidator();

        public ProductService(ISession session)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
        }

        /// <summary>
        /// Declared async, so a ValidationException here surfaces when the returned Task is
        /// awaited, not at the call itself.
        /// </summary>
        public async Task<IList<JsonElement>> GenericSearch(ProductSearchParameters searchParameters)
        {
            var (isValid, message) = _searchValidator.Validate(searchParameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            var response = await SendRequest("generic-search", searchParameters).ConfigureAwait(false);
            // GetProperty throws KeyNotFoundException if "products" is absent, and EnumerateArray
            // throws if it is not an array. ToList copies the elements, so an empty array gives an
            // empty list.
            return response.GetProperty("products").EnumerateArray().ToList();
        }

        public Task<JsonElement> GetMarketProperties(ProductMarketPropertiesParameters marketPropertiesParameters)
        {
            var (isValid, message) = _mktPropsValidator.Validate(marketPropertiesParameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }
            // Not async, so validation failures are thrown at the call, unlike GenericSearch.
            return SendRequest("get-market-properties", marketPropertiesParameters);
        }

        public Task<JsonElement> GetProductDetails(ProductDetailsParameters detailsParameters)
        {
            var (isValid, message) = _detailsValidator.Validate(detailsParameters);
            if (!isValid)
            {
                throw new ValidationException(message);
            }
            return SendRequest("get-product-details", detailsParameters);
        }

        /// <summary>
        /// Every product action shares this routing, with the action string naming the operation.
        /// </summary>
        private Task<JsonElement> SendRequest(string action, object parameters)
        {
            return _session.SendRequest("product", action, parameters);
        }
    }
}
