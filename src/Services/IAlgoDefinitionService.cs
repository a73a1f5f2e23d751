/*
 * Fetches algorithm strategies and the details of one algorithm as raw JSON.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IAlgoDefinitionService
    {
        Task<JsonElement> GetAlgoStrategies(AlgoStrategiesParameters parameters);

        Task<JsonElement> GetAlgoDetails(AlgoDetailsParameters parameters);
    }
}
