/*
 * Registers, sends, amends, cancels and pairs up pair orders, returning raw JSON.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Taldeto.Oems.WebService.Parameters;

namespace Taldeto.Oems.WebService.Services
{
    public interface IPairService
    {
        Task<JsonElement> Register(PairRegisterParameters parameters);

        /// <summary>
        /// Send and Amend take untyped objects, while the other calls take typed parameters.
        /// </summary>
        Task<JsonElement> Send(object parameters);

        Task<JsonElement> RegisterAndSend(PairRegisterParameters parameters);

        Task<JsonElement> Amend(object parameters);

        Task<JsonElement> Cancel(PairCancelParameters parameters);

        Task<JsonElement> PairUp(PairUpParameters parameters);
    }
}
