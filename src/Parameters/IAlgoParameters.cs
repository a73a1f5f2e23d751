/*
 * Symbol, symbol type and broker fields for algorithm parameters.
 */
namespace Taldeto.Oems.WebService.Parameters
{
    public interface IAlgoParameters
    {
        string Symbol { get; set; }

        string SymbolType { get; set; }

        string Broker { get; set; }
    }
}
