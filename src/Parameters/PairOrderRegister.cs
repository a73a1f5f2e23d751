/*
 * Pair order registration whose SkipAlgoParamValidation is the string "true" unless the JSON
 * supplies another value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Taldeto.Oems.WebService.Parameters
{
    public class PairOrderRegister : OrderRegister
    {
        [JsonPropertyName("skipAlgoParamValidation")]
        public string SkipAlgoParamValidation { get; set; } = "true";
    }
}
