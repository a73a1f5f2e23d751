/*
 * Fields shared by the algo requests, mapped to camelCase JSON names. The shown validators require
 * symbol and broker, while symbolType is optional.
 */
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public abstract class BaseAlgoParameters : IAlgoParameters
    {
        [JsonPropertyName("symbol")]
        public string Symbol { get; set; }
        [JsonPropertyName("symbolType")]
        public string SymbolType { get; set; }
        [JsonPropertyName("broker")]
        public string Broker { get; set; }
    }
}
