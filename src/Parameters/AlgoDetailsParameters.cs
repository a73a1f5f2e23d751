/*
 * Algo-details request that adds a strategy name and a free-form algoField to the shared symbol
 * and broker fields.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class AlgoDetailsParameters : BaseAlgoParameters
    {
        [JsonPropertyName("algoStrategy")]
        public string AlgoStrategy { get; set; }

        /// <summary>
        /// Declared as object, so System.Text.Json serializes whatever runtime value it holds.
        /// </summary>
        [JsonPropertyName("algoField")]
        public object AlgoField { get; set; }
    }
}
