/*
 * Reads and writes a single token string asynchronously.
 */
using System.Threading.Tasks;

namespace Taldeto.Oems.WebService
{
    public interface ITokenPersistence
    {
        Task<string> Get();
        Task Set(string token);
    }
}
