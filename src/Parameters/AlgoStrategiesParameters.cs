/*
 * Request for the list of algo strategies; it only carries the inherited symbol, symbolType and
 * broker fields.
 */
namespace Taldeto.Oems.WebService.Parameters
{
    public class AlgoStrategiesParameters : BaseAlgoParameters
    {
    }
}
